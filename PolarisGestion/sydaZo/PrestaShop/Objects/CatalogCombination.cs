using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Déclinaison PrestaShop (combinations) telle que l'exportation du catalogue l'écrit : ses codes, ses valeurs
	/// d'attributs et ses images en plus de son produit et de ses prix.
	/// </summary>
	public class CatalogCombination : Combination
	{
		/// <summary>Référence (code Polaris de l'article).</summary>
		[PrestaShop("reference")]
		public PrestaShopString Reference = new PrestaShopString();
		/// <summary>Code EAN13 (GENCODE) de l'article.</summary>
		[PrestaShop("ean13")]
		public PrestaShopString Ean13 = new PrestaShopString();
		/// <summary>
		/// Defaults to 1, so a combination written without setting this can be ordered one at a
		/// time.
		/// </summary>
		[PrestaShop("minimal_quantity")]
		public PrestaShopQty MinimalQuantity = new PrestaShopQty(1);
		/// <summary>Valeurs d'attributs (taille, niveaux) et images de la déclinaison.</summary>
		[PrestaShop("associations")]
		public PrestaShopCombinationAssociations Associations = new PrestaShopCombinationAssociations();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		/// <summary>Quantité d'une déclinaison neuve (les stocks sont ensuite ceux de stock_availables).</summary>
		[PrestaShop("quantity")]
		private PrestaShopQty _Quantity = new PrestaShopQty(0);
#pragma warning restore 0414

		/// <summary>
		/// Resource names come from Combination. A new combination starts with a quantity of 0
		/// because stock levels are then written through stock_availables.
		/// </summary>
		public CatalogCombination(PrestaShopWebService webService)
			: base(webService)
		{
		}
	}
}
