/*
 * Re-exposes members of PrestaShopSyncOptions as constants of that same type and value, so
 * PSSOptions.X works wherever a PrestaShopSyncOptions value is expected.
 */
namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Les options de PrestaShopSyncOptions sous le nom que leur donne le pont (mêmes valeurs, même champ Options).
	/// </summary>
	public static class PSSOptions
	{
		/// <summary>
		/// Each constant aliases the enum member of the same name, so adding one here needs that
		/// member to exist in PrestaShopSyncOptions or compilation fails.
		/// </summary>
		public const PrestaShopSyncOptions ActivateProductsDetailedInformations = PrestaShopSyncOptions.ActivateProductsDetailedInformations;
		public const PrestaShopSyncOptions ActivateSmartCategoriesSynchronisation = PrestaShopSyncOptions.ActivateSmartCategoriesSynchronisation;
		public const PrestaShopSyncOptions ActivateSmartLevelsLevel2025Ecsel = PrestaShopSyncOptions.ActivateSmartLevelsLevel2025Ecsel;
		public const PrestaShopSyncOptions ActivateTags = PrestaShopSyncOptions.ActivateTags;
		public const PrestaShopSyncOptions DoNotDisableCombinationlessProducts = PrestaShopSyncOptions.DoNotDisableCombinationlessProducts;
		public const PrestaShopSyncOptions DoNotSyncGenCodeWithReferenceColumnUsedAsSwitch = PrestaShopSyncOptions.DoNotSyncGenCodeWithReferenceColumnUsedAsSwitch;
		public const PrestaShopSyncOptions DontManagePrice = PrestaShopSyncOptions.DontManagePrice;
		public const PrestaShopSyncOptions SendUpdatedPrices = PrestaShopSyncOptions.SendUpdatedPrices;
	}
}
