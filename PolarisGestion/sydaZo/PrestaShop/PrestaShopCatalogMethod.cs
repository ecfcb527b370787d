namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Façon d'exporter le catalogue Polaris en produits PrestaShop.
	/// </summary>
	public enum PrestaShopCatalogMethod
	{
		/// <summary>Un produit par modèle, ses déclinaisons quand il en a plusieurs.</summary>
		Natural = 0,
		/// <summary>Un produit par modèle, toujours avec ses déclinaisons.</summary>
		Strict = 1,
		/// <summary>Un produit par article.</summary>
		Unstrict = 2
	}
}
