using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TemplateObjet
{
	/// <summary>
	/// Objet d'options gardé avec les réglages du poste : Save écrit son type concret et ses champs publics
	/// (XmlSerializer du type réel) dans un fichier, Load le relit sous ce même type.
	/// </summary>
	[Serializable]
	public class AutoObject
	{
		/// <summary>
		/// Attribut de la racine du document qui nomme le type concret (« Espace.Type, Assembly »).
		/// </summary>
		private const string AttributType = "AutoObjectType";

		/// <summary>
		/// Écrit l'objet dans le fichier (remplacé s'il existe).
		/// </summary>
		public void Save(string fichier)
		{
			Type type = GetType();
			XDocument document = new XDocument();
			using (var writer = document.CreateWriter())
				new XmlSerializer(type).Serialize(writer, this);
			// The type is stored as "FullName, AssemblyName" without a version, so Load can
			// resolve it by assembly name.
			document.Root.SetAttributeValue(AttributType, type.FullName + ", " + type.Assembly.GetName().Name);
			document.Save(fichier);
		}

		/// <summary>
		/// Relit l'objet écrit par Save, sous son type concret ; null si le fichier n'existe pas.
		/// </summary>
		public static AutoObject Load(string fichier)
		{
			if (!File.Exists(fichier))
				return null;
			XDocument document = XDocument.Load(fichier);
			// A file without this attribute is rejected rather than read under the base type.
			string nomType = (string)document.Root.Attribute(AttributType);
			if (nomType == null)
				throw new InvalidDataException(string.Format("{0} : le type de l'objet n'est pas indiqué", fichier));
			Type type = Type.GetType(nomType, true);
			// The check runs before deserializing, so a file that names another type is never
			// instantiated.
			if (!typeof(AutoObject).IsAssignableFrom(type))
				throw new InvalidDataException(string.Format("{0} : {1} n'est pas un AutoObject", fichier, nomType));
			using (var reader = document.Root.CreateReader())
				return (AutoObject)new XmlSerializer(type).Deserialize(reader);
		}
	}
}
