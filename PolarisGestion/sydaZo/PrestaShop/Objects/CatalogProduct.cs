using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Produit PrestaShop (products) tel que l'exportation du catalogue l'écrit : textes, codes, marque, catégories,
	/// mots-clés, caractéristiques et déclinaison par défaut. Les prix et les stocks sont ceux que la
	/// synchronisation des stocks écrit (Product, Combination, stock_availables) : un produit créé ici part d'un
	/// prix nul.
	/// </summary>
	public class CatalogProduct : PrestaShopResource
	{
		[PrestaShop("name")]
		public PrestaShopLocalizedString Name = new PrestaShopLocalizedString();
		/// <summary>Nom dans l'adresse du produit (lettres, chiffres et tirets).</summary>
		[PrestaShop("link_rewrite")]
		public PrestaShopLocalizedString LinkRewrite = new PrestaShopLocalizedString();
		[PrestaShop("description")]
		public PrestaShopLocalizedString Description = new PrestaShopLocalizedString();
		/// <summary>Résumé.</summary>
		[PrestaShop("description_short")]
		public PrestaShopLocalizedString DescriptionShort = new PrestaShopLocalizedString();
		/// <summary>
		/// A product with combinations also has a reference and EAN13 on each combination in
		/// CatalogCombination.
		/// </summary>
		[PrestaShop("reference")]
		public PrestaShopString Reference = new PrestaShopString();
		/// <summary>Code EAN13 d'un produit sans déclinaison.</summary>
		[PrestaShop("ean13")]
		public PrestaShopString Ean13 = new PrestaShopString();
		/// <summary>
		/// Defaults to true, so a product written without setting this is created active.
		/// </summary>
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool(true);
		/// <summary>Marque ; 0 : aucune.</summary>
		[PrestaShop("id_manufacturer")]
		public PrestaShopID ManufacturerID = new PrestaShopID() { Value = "0" };
		/// <summary>
		/// Unlike ManufacturerID and TaxRulesGroupID, which start at "0", this starts as a bare
		/// PrestaShopID.
		/// </summary>
		[PrestaShop("id_category_default")]
		public PrestaShopID DefaultCategoryID = new PrestaShopID();
		/// <summary>Groupe de règles de taxes ; 0 : aucun.</summary>
		[PrestaShop("id_tax_rules_group")]
		public PrestaShopID TaxRulesGroupID = new PrestaShopID() { Value = "0" };
		/// <summary>Déclinaison par défaut ; vide pour un produit sans déclinaison.</summary>
		[PrestaShop("id_default_combination")]
		public PrestaShopID DefaultCombinationID = new PrestaShopID();
		/// <summary>
		/// Categories, keywords and features travel here rather than in plain fields, so they are
		/// written together with the product.
		/// </summary>
		[PrestaShop("associations")]
		public PrestaShopCatalogProductAssociations Associations = new PrestaShopCatalogProductAssociations();
		/// <summary>
		/// Prix de vente HT de base : celui que la synchronisation des stocks écrit pour un produit sans déclinaison,
		/// nul pour un produit à déclinaisons (chacune porte le prix entier).
		/// </summary>
		[PrestaShop("price")]
		public PrestaShopFloat BasePrice = new PrestaShopFloat();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		/// <summary>Prix d'achat HT à la création ; ensuite celui que la synchronisation des stocks écrit.</summary>
		[PrestaShop("wholesale_price")]
		private PrestaShopFloat _WholesalePrice = new PrestaShopFloat();
		// Champs calculés que PrestaShop donne en lecture et refuse à l'écriture (« parameter not writable ») :
		// ils ne sont pas renvoyés.
		[PrestaShop("manufacturer_name", ReadOnly = true)]
		private PrestaShopString _ManufacturerName = new PrestaShopString();
		/// <summary>
		/// Stock is not written from here: a new product starts at zero, and later stock comes from
		/// the stock synchronization.
		/// </summary>
		[PrestaShop("quantity", ReadOnly = true)]
		private PrestaShopQty _Quantity = new PrestaShopQty();
		[PrestaShop("position_in_category", ReadOnly = true)]
		private PrestaShopString _PositionInCategory = new PrestaShopString();
		[PrestaShop("id_default_image", ReadOnly = true)]
		private PrestaShopString _DefaultImageID = new PrestaShopString();
#pragma warning restore 0414

		/// <summary>
		/// Passes the resource name "products" and the element name "product" to the base,
		/// following PrestaShop's spelling.
		/// </summary>
		public CatalogProduct(PrestaShopWebService webService)
			: base(webService, "products", "product")
		{
		}
	}
}
