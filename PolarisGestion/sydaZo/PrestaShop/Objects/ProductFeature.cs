using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Caractéristique de produit PrestaShop (product_features) : collection, saison…
	/// </summary>
	public class ProductFeature : PrestaShopResource
	{
		[PrestaShop("name")]
		public PrestaShopLocalizedString Name = new PrestaShopLocalizedString();

		/// <summary>
		/// "product_feature" must be the root of each response. Otherwise Load and Store throw.
		/// </summary>
		public ProductFeature(PrestaShopWebService webService)
			: base(webService, "product_features", "product_feature")
		{
		}
	}
}
