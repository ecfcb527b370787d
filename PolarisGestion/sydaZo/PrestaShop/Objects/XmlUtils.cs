using System.Xml;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Aides de lecture des documents XML de PrestaShop.
	/// </summary>
	public static class XmlUtils
	{
		/// <summary>
		/// Le premier élément enfant direct de ce nom local (sans tenir compte de la casse) ; null s'il n'y en a pas.
		/// </summary>
		public static XmlNode XmlFindChild(XmlNode parent, string localName)
		{
			if (parent == null)
				return null;
			// Only direct children are scanned; text and comment nodes are skipped and nested
			// elements are not searched.
			foreach (XmlNode enfant in parent.ChildNodes)
				if (enfant.NodeType == XmlNodeType.Element && string.Equals(enfant.LocalName, localName, System.StringComparison.OrdinalIgnoreCase))
					return enfant;
			return null;
		}
	}
}
