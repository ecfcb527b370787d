/*
 * Boolean field that reads 1 or true (in any case, once trimmed) as true and anything else as
 * false. It always writes, hashes and prints 1 or 0.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Booléen d'une ressource PrestaShop : 1 pour vrai, 0 (ou vide) pour faux.
	/// </summary>
	public class PrestaShopBool : PrestaShopBaseType
	{
		public bool Value = false;

		public PrestaShopBool()
		{
		}

		public PrestaShopBool(bool defaultValue)
		{
			Value = defaultValue;
		}

		protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
		{
			string texte = (readingNode.InnerText ?? "").Trim();
			// Example: " TRUE " trims to TRUE and is true, while "yes" or an empty element gives
			// false.
			Value = texte == "1" || string.Equals(texte, "true", StringComparison.OrdinalIgnoreCase);
		}

		protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
		{
			xmlWriter.WriteString(Value ? "1" : "0");
		}

		public override HashSized ComputeHash()
		{
			return HashSized.FromString(Value ? "1" : "0");
		}

		public override string ToString()
		{
			return Value ? "1" : "0";
		}
	}
}
