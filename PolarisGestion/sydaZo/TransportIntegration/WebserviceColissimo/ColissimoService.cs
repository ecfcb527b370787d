using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using TemplateObjet;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
	/// <summary>
	/// Client du web service d'étiquettes Colissimo : la commande est envoyée en JSON à {ServiceUrl}generateLabel
	/// (checkGenerateLabel en mode test, qui la valide sans créer de colis) ; la réponse multipart/mixed porte les
	/// messages du service et le numéro de colis (jsonInfos), l'étiquette (label) et la déclaration CN23 (cn23).
	/// </summary>
	public class ColissimoService
	{
		/// <summary>Adresse du web service (réglage du service, ColissimoServer), terminée par « / ».</summary>
		public static string ServiceUrl = "";

		/// <summary>Mode test : la commande est validée par le service, sans colis ni étiquette.</summary>
		public bool TestMode { get; set; }

		/// <summary>
		/// Blocks on .Result for the POST and for each read of the response.
		/// </summary>
		public ReponseEtiquette GenerationEtiquette(IColissimoCmd cmd)
		{
			if (string.IsNullOrEmpty(ServiceUrl))
				throw new LException("L'adresse du web service Colissimo n'est pas définie dans les réglages (ColissimoServer).");
			JsonMediaTypeFormatter json = new JsonMediaTypeFormatter();
			// Enums go out by name, so renaming a FormatsEtq or product value changes what is
			// sent.
			json.SerializerSettings.Converters.Add(new StringEnumConverter());
			json.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
			using (HttpClient client = new HttpClient())
			using (HttpResponseMessage reponse = client.PostAsync(ServiceUrl + (TestMode ? "checkGenerateLabel" : "generateLabel"), cmd, json).Result)
			{
				Dictionary<string, byte[]> parties = new Dictionary<string, byte[]>();
				if (reponse.Content.IsMimeMultipartContent())
				{
					foreach (HttpContent partie in reponse.Content.ReadAsMultipartAsync().Result.Contents)
					{
						IEnumerable<string> id;
						// Parts are kept by Content-ID without angle brackets; parts without one
						// are dropped.
						if (partie.Headers.TryGetValues("Content-ID", out id))
							parties[id.First().Trim('<', '>')] = partie.ReadAsByteArrayAsync().Result;
					}
				}
				else
					parties["jsonInfos"] = reponse.Content.ReadAsByteArrayAsync().Result;

				byte[] infos;
				if (!parties.TryGetValue("jsonInfos", out infos))
					throw new LException("Réponse illisible du web service Colissimo (HTTP {0})", (int)reponse.StatusCode);
				JObject jsonInfos = JObject.Parse(System.Text.Encoding.UTF8.GetString(infos));
				string[] erreurs = (jsonInfos["messages"] ?? new JArray()).Where(m => (string)m["type"] == "ERROR")
					.Select(m => string.Format("{0} ({1})", (string)m["messageContent"], (string)m["id"])).ToArray();
				// Service errors come first; without any, a failed HTTP status gives its reason
				// phrase.
				if (erreurs.Length > 0 || !reponse.IsSuccessStatusCode)
					throw new LException("Le web service Colissimo refuse la commande : {0}", erreurs.Length > 0 ? string.Join(" ; ", erreurs) : reponse.ReasonPhrase);

				byte[] label, cn23;
				parties.TryGetValue("label", out label);
				// label and cn23 stay null when the response has no such part, for example in test
				// mode.
				parties.TryGetValue("cn23", out cn23);
				return new ReponseEtiquette { NoColis = (string)jsonInfos.SelectToken("labelV2Response.parcelNumber"), PDF = label, CN23 = cn23 };
			}
		}
	}
}
