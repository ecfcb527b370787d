using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using logger;
using LoadResources;
using NetworkLayer.Comm;
using Newtonsoft.Json;

namespace IOLicence
{
	/// <summary>
	/// La licence de l'installation : son numéro, lu dans les réglages du service, et ce que le serveur de licences lui
	/// accorde au démarrage (options et leur nombre, spécifiques, droits). Sans accord du serveur, elle n'accorde rien.
	/// </summary>
	public class Licence
	{
		[JsonIgnore]
		public readonly string LicenceID;
		[JsonProperty]
		private Dictionary<IOLicenceOptions, int> Options = new Dictionary<IOLicenceOptions, int>();
		[JsonProperty]
		private HashSet<string> Specifics = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		[JsonProperty]
		private HashSet<CSTRights> Rights = new HashSet<CSTRights>();

		public Licence(VNWConfig config)
		{
			// A null config or a null id gives an empty id, never null.
			LicenceID = config != null ? config.LicenceID ?? "" : "";
		}

		/// <summary>
		/// Demande la licence au serveur de licences des réglages : GET {LicenceServer}?licence=…&amp;produit=…&amp;version=…,
		/// qui répond par la licence accordée (JSON : Options, Specifics, Rights) ou la refuse.
		/// </summary>
		public static Licence Demande(VNWConfig config, ULog log)
		{
			Licence licence = new Licence(config);
			if (string.IsNullOrEmpty(config.LicenceServer))
			{
				log.Warning(LoadPack.Translate("Aucun serveur de licences dans les réglages : la licence n'accorde rien."));
				return licence;
			}
			try
			{
				using (WebClient client = new WebClient())
				{
					// The licence id and product name are URL-escaped; the version is inserted as
					// it is.
					string reponse = client.DownloadString(string.Format("{0}?licence={1}&produit={2}&version={3}", config.LicenceServer,
						Uri.EscapeDataString(licence.LicenceID), Uri.EscapeDataString(LoadPack.ProductName), LoadPack.ProductVersion));
					// Fills the private JsonProperty fields over their empty defaults; LicenceID
					// is JsonIgnore, so the answer cannot change it.
					JsonConvert.PopulateObject(reponse, licence);
					log.Info(LoadPack.Translate("Licence n°{0} accordée"), licence.LicenceID);
				}
			}
			catch (WebException e)
			{
				log.Warning(e, LoadPack.Translate("Licence n°{0} refusée par le serveur de licences {1}, elle n'accorde rien"), licence.LicenceID, config.LicenceServer);
			}
			return licence;
		}

		/// <summary>
		/// Le nombre accordé de l'option (sites, postes…) ; 0 si elle n'est pas accordée.
		/// </summary>
		public int GetOptionNb(IOLicenceOptions option)
		{
			int nombre;
			return Options.TryGetValue(option, out nombre) ? nombre : 0;
		}

		/// <summary>
		/// La licence accorde-t-elle tous ces spécifiques (séparés par des virgules) ?
		/// </summary>
		public bool ContainsAllSpecifics(string specifics)
		{
			// Each name is trimmed and compared ignoring case, e.g. "a, B" is granted when the
			// licence holds A and b.
			return specifics.Split(',').Select(s => s.Trim()).All(Specifics.Contains);
		}

		/// <summary>
		/// La licence accorde-t-elle ce droit ?
		/// </summary>
		public bool HasRight(CSTRights droit)
		{
			return Rights.Contains(droit);
		}
	}
}
