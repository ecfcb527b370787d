/*
 * Declares the tag resource with a language identifier and a name. The name is a plain
 * untranslated string, so each tag is tied to one language.
 */
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Mot-clé PrestaShop (tags), dans une langue.
	/// </summary>
	public class Tag : PrestaShopResource
	{
		[PrestaShop("id_lang")]
		public PrestaShopID LangID = new PrestaShopID();
		[PrestaShop("name")]
		public PrestaShopString Name = new PrestaShopString();

		public Tag(PrestaShopWebService webService)
			: base(webService, "tags", "tag")
		{
		}
	}
}
