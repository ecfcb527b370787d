using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Valeur d'un attribut des déclinaisons PrestaShop (product_option_values) : une taille, un niveau…
	/// </summary>
	public class ProductOptionValue : PrestaShopResource
	{
		/// <summary>L'attribut (product_options) de la valeur.</summary>
		[PrestaShop("id_attribute_group")]
		public PrestaShopID OptionID = new PrestaShopID();
		[PrestaShop("name")]
		public PrestaShopLocalizedString Name = new PrestaShopLocalizedString();

		/// <summary>
		/// OptionID maps to the element id_attribute_group. A created value sends whatever OptionID
		/// holds, its new-resource default unless set.
		/// </summary>
		public ProductOptionValue(PrestaShopWebService webService)
			: base(webService, "product_option_values", "product_option_value")
		{
		}
	}
}
