using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Catégorie PrestaShop (categories).
	/// </summary>
	public class Category : PrestaShopResource
	{
		/// <summary>Profondeur dans l'arbre des catégories (racine 0, accueil 1).</summary>
		[PrestaShop("level_depth")]
		public PrestaShopQty LevelDepth = new PrestaShopQty();
		/// <summary>
		/// id_parent stays at its new-resource value whenever the read element lacks it. Charge
		/// resets every field first.
		/// </summary>
		[PrestaShop("id_parent")]
		public PrestaShopID ParentCategoryID = new PrestaShopID();

		/// <summary>
		/// Categories are stored under the resource name "categories", and each response must have
		/// "category" as its root element. Otherwise Load throws.
		/// </summary>
		public Category(PrestaShopWebService webService)
			: base(webService, "categories", "category")
		{
		}
	}
}
