using Newtonsoft.Json;

namespace TemplateObjet
{
	/// <summary>
	/// Lecture et écriture d'un objet en JSON (Newtonsoft.Json, champs publics).
	/// </summary>
	public class SerializableJSON<T>
	{
		/// <summary>
		/// L'objet décodé du document JSON ; la valeur par défaut de T si le document est vide.
		/// </summary>
		public static T LoadFromJSON(string json)
		{
			// null, empty or blank text gives default(T) without calling Newtonsoft.
			if (string.IsNullOrWhiteSpace(json))
				return default(T);
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string ToJSON(T objet)
		{
			// A null object gives the text "null".
			return JsonConvert.SerializeObject(objet);
		}
	}
}
