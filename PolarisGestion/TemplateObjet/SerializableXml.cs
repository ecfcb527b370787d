using System;
using System.IO;
using System.Xml.Serialization;

namespace TemplateObjet
{
	/// <summary>
	/// Objet de paramètres enregistré en XML (XmlSerializer) : T est la classe elle-même.
	/// </summary>
	public class SerializableXml<T> where T : class
	{
		/// <summary>
		/// Relit l'objet depuis son document XML ; null si le document ne se décode pas.
		/// </summary>
		public static T LoadFromXML(string xml)
		{
			try
			{
				return LoadFromXMLWithError(xml);
			}
			catch (Exception)
			{
				// Any failure becomes null, a null xml included, so callers cannot tell a bad
				// document from a missing one.
				return null;
			}
		}

		/// <summary>
		/// Relit l'objet depuis un lecteur de document XML ; null si le document ne se décode pas.
		/// </summary>
		public static T LoadFromXML(TextReader reader)
		{
			try
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Relit l'objet depuis son document XML ; lève une exception si le document ne se décode pas.
		/// </summary>
		public static T LoadFromXMLWithError(string xml)
		{
			// Exceptions propagate. XmlSerializer reports parse errors as
			// InvalidOperationException.
			using (StringReader reader = new StringReader(xml))
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}
	}
}
