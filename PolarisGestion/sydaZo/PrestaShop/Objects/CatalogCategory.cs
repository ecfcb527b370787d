using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Catégorie PrestaShop (categories) telle que l'exportation du catalogue l'écrit : ses textes et son état en
	/// plus de sa place dans l'arbre.
	/// </summary>
	public class CatalogCategory : Category
	{
		[PrestaShop("name")]
		public PrestaShopLocalizedString Name = new PrestaShopLocalizedString();
		/// <summary>Nom dans l'adresse de la catégorie (lettres, chiffres et tirets).</summary>
		[PrestaShop("link_rewrite")]
		public PrestaShopLocalizedString LinkRewrite = new PrestaShopLocalizedString();
		[PrestaShop("description")]
		public PrestaShopLocalizedString Description = new PrestaShopLocalizedString();
		/// <summary>
		/// Defaults to true, so a category written without setting this is created active.
		/// </summary>
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool(true);

		/// <summary>
		/// Resource names come from Category.
		/// </summary>
		public CatalogCategory(PrestaShopWebService webService)
			: base(webService)
		{
		}
	}
}
