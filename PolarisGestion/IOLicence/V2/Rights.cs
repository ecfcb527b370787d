using System.Collections.Generic;
using Newtonsoft.Json;

namespace IOLicence.V2
{
	/// <summary>
	/// Droits accordés (par exemple à un accès applicatif), enregistrés en JSON.
	/// </summary>
	public class Rights
	{
		public List<string> Granted = new List<string>();

		/// <summary>
		/// Relit les droits ; un texte vide n'accorde aucun droit.
		/// </summary>
		public static Rights FromJSON(string json)
		{
			// A null or empty text gives an empty list; any other text must be valid JSON.
			if (string.IsNullOrEmpty(json))
				return new Rights();
			return JsonConvert.DeserializeObject<Rights>(json);
		}

		public string ToJSON()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
