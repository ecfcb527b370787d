using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Référence d'un produit ou d'une déclinaison chez un fournisseur PrestaShop (product_suppliers) : le pont y
	/// range le code Polaris des articles, sous son propre fournisseur.
	/// </summary>
	public class ProductSupplier : PrestaShopResource
	{
		[PrestaShop("id_product")]
		public PrestaShopID ProductID = new PrestaShopID();
		/// <summary>Déclinaison ; 0 : le produit lui-même (produit sans déclinaison).</summary>
		[PrestaShop("id_product_attribute")]
		public PrestaShopID CombinationID = new PrestaShopID() { Value = "0" };
		/// <summary>
		/// Lookups in PrestaShopWebService filter product_suppliers on id_supplier, so a reference
		/// stored under another supplier is never found by them.
		/// </summary>
		[PrestaShop("id_supplier")]
		public PrestaShopID SupplierID = new PrestaShopID();
		/// <summary>
		/// Matched whole against trimmed Polaris codes of type 0 when stocks, mappings and
		/// unpublication are read.
		/// </summary>
		[PrestaShop("product_supplier_reference")]
		public PrestaShopString Reference = new PrestaShopString();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		// Champs que PrestaShop attend à la création : prix d'achat inconnu, dans la monnaie de la boutique.
		[PrestaShop("id_currency")]
		private PrestaShopID _CurrencyID = new PrestaShopID() { Value = "0" };
		[PrestaShop("product_supplier_price_te")]
		private PrestaShopFloat _PriceTE = new PrestaShopFloat();
#pragma warning restore 0414

		/// <summary>
		/// Collection and element names as used in the web service URLs and XML.
		/// </summary>
		public ProductSupplier(PrestaShopWebService webService)
			: base(webService, "product_suppliers", "product_supplier")
		{
		}
	}
}
