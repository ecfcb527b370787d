using System;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Options d'un site PrestaShop (PrestaShopXmlConfig.Options), cumulables. Dans le XML, les noms des options
	/// retenues séparés par des espaces.
	/// </summary>
	[Flags]
	public enum PrestaShopSyncOptions
	{
		/// <summary>
		/// Each option is its own bit so they combine, e.g. DontManagePrice | NoStockSync |
		/// ActivateTags = 0x0001 | 0x0004 | 0x0100 = 0x0105. Callers test (Options &amp; flag)
		/// against 0, so a new option needs a bit not used above.
		/// </summary>
		Aucune = 0,
		/// <summary>Les prix de vente ne sont pas envoyés (ni promotions).</summary>
		DontManagePrice = 0x0001,
		/// <summary>Les codes EAN13 (GENCODE) ne servent pas à retrouver les produits.</summary>
		DontUseGENCODEToSync = 0x0002,
		/// <summary>Les stocks ne sont pas envoyés.</summary>
		NoStockSync = 0x0004,
		/// <summary>Le prix d'achat HT est envoyé (LinkApi).</summary>
		SendPAHT = 0x0008,
		/// <summary>Les niveaux qui définissent le modèle complètent aussi son nom (LinkApi).</summary>
		ConcatenateLevelsInName = 0x0010,
		/// <summary>Les informations détaillées des produits (collection, saison, RFS) sont exportées.</summary>
		ActivateProductsDetailedInformations = 0x0020,
		/// <summary>Les catégories sont exportées depuis la classification Polaris.</summary>
		ActivateSmartCategoriesSynchronisation = 0x0040,
		/// <summary>Les niveaux sont exportés jumelés.</summary>
		ActivateSmartLevelsLevel2025Ecsel = 0x0080,
		/// <summary>Les mots-clés (tags) sont exportés.</summary>
		ActivateTags = 0x0100,
		/// <summary>Un produit dont les déclinaisons n'ont plus de stock est désactivé, et réactivé quand elles en retrouvent.</summary>
		DoNotDisableCombinationlessProducts = 0x0200,
		/// <summary>Seuls les codes de référence (type 0) servent aux stocks.</summary>
		DoNotSyncGenCodeWithReferenceColumnUsedAsSwitch = 0x0400,
		/// <summary>Les prix d'achat modifiés sont envoyés avec les stocks.</summary>
		SendUpdatedPrices = 0x0800,
		/// <summary>Les soldes et promotions sont envoyés avec les stocks et les prix.</summary>
		EcartTotalHT = 0x1000
	}
}
