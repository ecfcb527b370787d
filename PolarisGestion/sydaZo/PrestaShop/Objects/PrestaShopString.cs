/*
 * Holds one untranslated text value of a PrestaShop resource. It reads the value from the
 * element's inner text, writes it back as a CDATA section, and computes its hash from the value; a
 * null default becomes empty.
 */
using System.Xml;
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Texte d'une ressource PrestaShop (non traduit) ; vide quand l'élément est vide ou absent.
	/// </summary>
	public class PrestaShopString : PrestaShopBaseType
	{
		public string Value = "";

		public PrestaShopString()
		{
		}

		public PrestaShopString(string defaultValue)
		{
			Value = defaultValue ?? "";
		}

		protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
		{
			Value = readingNode.InnerText ?? "";
		}

		protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
		{
			// CDATA keeps characters such as < and & in the text from being parsed as markup.
			xmlWriter.WriteCData(Value ?? "");
		}

		public override HashSized ComputeHash()
		{
			return HashSized.FromString(Value);
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
