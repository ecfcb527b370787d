using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Produit PrestaShop (products).
	/// </summary>
	public class Product : PrestaShopResource
	{
		/// <summary>
		/// Defaults to false: a created product goes out inactive unless Active is set.
		/// </summary>
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool();
		/// <summary>Prix de vente HT.</summary>
		[PrestaShop("price")]
		public PrestaShopFloat BasePrice = new PrestaShopFloat();
		/// <summary>Prix d'achat HT.</summary>
		[PrestaShop("wholesale_price")]
		public PrestaShopFloat PAHT = new PrestaShopFloat();
		[PrestaShop("associations")]
		public PrestaShopProductAssociations Associations = new PrestaShopProductAssociations();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		// Champs calculés que PrestaShop donne en lecture et refuse à l'écriture (« parameter not writable ») :
		// ils ne sont pas renvoyés.
		[PrestaShop("manufacturer_name", ReadOnly = true)]
		private PrestaShopString _ManufacturerName = new PrestaShopString();
		/// <summary>
		/// ReadOnly fields are loaded. EcritCorps drops them both when recopying the read element
		/// and when appending declared fields.
		/// </summary>
		[PrestaShop("quantity", ReadOnly = true)]
		private PrestaShopQty _Quantity = new PrestaShopQty();
#pragma warning restore 0414

		public Product(PrestaShopWebService webService)
			: base(webService, "products", "product")
		{
		}
	}
}
