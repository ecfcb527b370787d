using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Attribut (groupe d'options) des déclinaisons PrestaShop (product_options) : taille, niveaux…
	/// </summary>
	public class ProductOption : PrestaShopResource
	{
		[PrestaShop("name")]
		public PrestaShopLocalizedString Name = new PrestaShopLocalizedString();
		/// <summary>Nom montré au client.</summary>
		[PrestaShop("public_name")]
		public PrestaShopLocalizedString PublicName = new PrestaShopLocalizedString();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		// Liste déroulante, sans nuancier de couleurs.
		[PrestaShop("is_color_group")]
		private PrestaShopBool _IsColorGroup = new PrestaShopBool(false);
		/// <summary>
		/// Neither private field can be set from outside. A created option goes out as group_type
		/// "select" with is_color_group 0, and a read option has its own values recopied.
		/// </summary>
		[PrestaShop("group_type")]
		private PrestaShopString _GroupType = new PrestaShopString("select");
#pragma warning restore 0414

		public ProductOption(PrestaShopWebService webService)
			: base(webService, "product_options", "product_option")
		{
		}
	}
}
