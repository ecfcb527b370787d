using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Valeur d'une caractéristique de produit PrestaShop (product_feature_values), partagée par les produits.
	/// </summary>
	public class ProductFeatureValue : PrestaShopResource
	{
		[PrestaShop("id_feature")]
		public PrestaShopID FeatureID = new PrestaShopID();
		[PrestaShop("value")]
		public PrestaShopLocalizedString Value = new PrestaShopLocalizedString();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		/// <summary>Une valeur propre à un seul produit (custom) n'est pas proposée aux autres : le pont n'en crée pas.</summary>
		[PrestaShop("custom")]
		private PrestaShopBool _Custom = new PrestaShopBool(false);
#pragma warning restore 0414

		/// <summary>
		/// _Custom is private and never set in code, only by Charge. A created value goes out with
		/// custom 0, and a read value has it recopied as read.
		/// </summary>
		public ProductFeatureValue(PrestaShopWebService webService)
			: base(webService, "product_feature_values", "product_feature_value")
		{
		}
	}
}
