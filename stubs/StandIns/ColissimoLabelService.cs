// Remplaçant (stand-in) du web service d'étiquettes Colissimo (generateLabel, checkGenerateLabel), auquel
// ColissimoService.GenerationEtiquette (PolarisGestion/sydaZo/TransportIntegration/WebserviceColissimo/ColissimoService.cs)
// envoie sa commande JSON (CmdGenerateLabel et ses classes, même dossier). Il valide la commande (identifiants,
// code produit, poids, adresses, format, douane hors Union européenne) et répond en multipart/mixed : jsonInfos
// (messages et numéro de colis), label (l'étiquette, un document texte UTF-8 fait de la commande) et cn23 (la
// déclaration en douane, si la commande en porte une). Une commande refusée reçoit HTTP 400 et les seuls
// messages ERROR (codes à la manière de Colissimo). checkGenerateLabel valide sans colis ni étiquette.
// Il écoute sur 127.0.0.1 seulement.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
	public class ColissimoLabelService : IDisposable
	{
		/// <summary>Les noms de l'énumération Produits du client.</summary>
		private static readonly string[] _Produits = { "DOM", "DOS", "COM", "CDS", "COLI" };

		/// <summary>Les noms de l'énumération FormatsEtq du client.</summary>
		private static readonly string[] _Formats = { "PDF_A4_300dpi", "PDF_10x15_300dpi", "ZPL_10x15_203dpi", "ZPL_10x15_300dpi" };

		/// <summary>Les pays sans douane : la liste de CmdGenerateLabel.AutoDetectCustoms.</summary>
		private static readonly string[] _PaysSansDouane = { "fr", "de", "at", "be", "bg", "cy", "hr", "dk", "es", "ee", "fi", "el", "gr",
			"hu", "ie", "it", "lv", "lt", "lu", "mt", "nl", "pl", "pt", "cz", "ro", "uk", "gb", "u1", "sk", "si", "se" };

		private readonly HttpListener _Ecouteur = new HttpListener();
		private readonly string _Contrat;
		private readonly string _MotDePasse;
		private readonly List<JObject> _Commandes = new List<JObject>();
		private int _Etiquettes;

		/// <summary>
		/// Démarre le service sur http://127.0.0.1:{port}/ (port 0 : un port libre), avec le contrat et le mot de passe attendus.
		/// </summary>
		public ColissimoLabelService(int port, string contractNumber, string password)
		{
			_Contrat = contractNumber;
			_MotDePasse = password;
			if (port == 0)
				port = GarvarenShop.PortLibre();
			Port = port;
			_Ecouteur.Prefixes.Add(Url);
			_Ecouteur.Start();
			_Ecouteur.BeginGetContext(_Repondre, null);
		}

		public int Port { get; private set; }

		/// <summary>L'adresse à mettre dans ColissimoService.ServiceUrl (réglage ColissimoServer).</summary>
		public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

		/// <summary>Les commandes reçues (lisibles), dans l'ordre d'arrivée, acceptées ou non.</summary>
		public IReadOnlyList<JObject> Commandes { get { lock (_Commandes) return _Commandes.ToList(); } }

		/// <summary>Le nombre d'étiquettes produites.</summary>
		public int Etiquettes { get { return _Etiquettes; } }

		private void _Repondre(IAsyncResult resultat)
		{
			HttpListenerContext contexte;
			try
			{
				contexte = _Ecouteur.EndGetContext(resultat);
				_Ecouteur.BeginGetContext(_Repondre, null);
			}
			catch (Exception)
			{
				return;
			}
			string chemin = contexte.Request.Url.AbsolutePath;
			bool essai = chemin.EndsWith("/checkGenerateLabel");
			if (contexte.Request.HttpMethod != "POST" || (!essai && !chemin.EndsWith("/generateLabel")))
			{
				_Envoyer(contexte.Response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Inconnu : " + chemin));
				return;
			}

			// Les dates restent des textes, les nombres des décimaux (le poids se relit tel qu'envoyé).
			JObject cmd = null;
			List<JObject> erreurs = new List<JObject>();
			try
			{
				cmd = JObject.Load(new JsonTextReader(new StreamReader(contexte.Request.InputStream, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
			}
			catch (JsonException)
			{
				erreurs.Add(_Message("30001", "ERROR", "La commande n'est pas un objet JSON lisible"));
			}
			if (cmd != null)
			{
				lock (_Commandes)
					_Commandes.Add(cmd);
				_Verifier(cmd, erreurs);
			}
			if (erreurs.Count > 0)
			{
				Console.WriteLine("[colissimo] commande refusée : {0}", string.Join(" ; ", erreurs.Select(m => (string)m["messageContent"])));
				_Envoyer(contexte.Response, 400, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(new JObject(new JProperty("messages", new JArray(erreurs))).ToString(Formatting.None)));
				return;
			}

			JObject infos = new JObject(new JProperty("messages", new JArray(_Message("0", "SUCCESS", "La requête a été traitée avec succès"))));
			List<Tuple<string, string, byte[]>> parties = new List<Tuple<string, string, byte[]>>();
			if (!essai)
			{
				string colis = string.Format("6A{0:D11}", Interlocked.Increment(ref _Etiquettes));
				infos["labelV2Response"] = new JObject(new JProperty("parcelNumber", colis));
				// The label part is always a UTF-8 text document that _Etiquette builds from the
				// command, whatever outputPrintingType asks for. The real Colissimo service
				// returns the label itself in the requested PDF or ZPL format.
				parties.Add(Tuple.Create("label", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(_Etiquette(cmd, colis))));
				if (_Nombre(cmd, "letter.customsDeclarations.includeCustomsDeclarations") == 1)
					parties.Add(Tuple.Create("cn23", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(_CN23(cmd, colis))));
				Console.WriteLine("[colissimo] colis {0} pour {1}", colis, _Texte(cmd, "letter.addressee.address.lastName"));
			}
			parties.Insert(0, Tuple.Create("jsonInfos", "application/json; charset=utf-8", Encoding.UTF8.GetBytes(infos.ToString(Formatting.None))));

			// Le multipart/mixed, écrit à la main : une limite, puis chaque partie avec son Content-ID.
			string limite = "uuid-" + Guid.NewGuid().ToString("N");
			MemoryStream corps = new MemoryStream();
			foreach (Tuple<string, string, byte[]> partie in parties)
			{
				byte[] entete = Encoding.ASCII.GetBytes(string.Format("--{0}\r\nContent-Type: {1}\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <{2}>\r\n\r\n", limite, partie.Item2, partie.Item1));
				corps.Write(entete, 0, entete.Length);
				corps.Write(partie.Item3, 0, partie.Item3.Length);
				corps.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
			}
			corps.Write(Encoding.ASCII.GetBytes("--" + limite + "--\r\n"), 0, limite.Length + 6);
			_Envoyer(contexte.Response, 200, "multipart/mixed; boundary=" + limite, corps.ToArray());
		}

		private static void _Envoyer(HttpListenerResponse reponse, int statut, string type, byte[] corps)
		{
			reponse.StatusCode = statut;
			reponse.ContentType = type;
			reponse.Close(corps, false);
		}

		private static JObject _Message(string id, string type, string texte)
		{
			return new JObject(new JProperty("id", id), new JProperty("type", type), new JProperty("messageContent", texte));
		}

		private static string _Texte(JToken racine, string chemin)
		{
			JValue valeur = racine.SelectToken(chemin) as JValue;
			return valeur == null || valeur.Value == null ? "" : Convert.ToString(valeur.Value, CultureInfo.InvariantCulture).Trim();
		}

		private static decimal _Nombre(JToken racine, string chemin)
		{
			decimal nombre;
			return decimal.TryParse(_Texte(racine, chemin), NumberStyles.Float, CultureInfo.InvariantCulture, out nombre) ? nombre : 0;
		}

		private void _Verifier(JObject cmd, List<JObject> erreurs)
		{
			Action<string, string> erreur = (id, texte) => erreurs.Add(_Message(id, "ERROR", texte));
			Action<string, JToken, string, string> requis = (id, racine, prefixe, chemin) =>
			{
				if (_Texte(racine, chemin) == "")
					erreur(id, string.Format("Le champ {0}{1} est absent ou vide", prefixe, chemin));
			};
			if (_Texte(cmd, "contractNumber") != _Contrat || _Texte(cmd, "password") != _MotDePasse)
				erreur("30000", "Identifiant (contractNumber) ou mot de passe (password) incorrect");
			if (!_Produits.Contains(_Texte(cmd, "letter.service.productCode")))
				erreur("30100", string.Format("Le code produit letter.service.productCode « {0} » est incorrect", _Texte(cmd, "letter.service.productCode")));
			decimal poids = _Nombre(cmd, "letter.parcel.weight");
			if (poids <= 0 || poids > 30)
				erreur("30108", string.Format("Le poids du colis letter.parcel.weight « {0} » doit être supérieur à 0 et d'au plus 30 kg", _Texte(cmd, "letter.parcel.weight")));
			if (!_Formats.Contains(_Texte(cmd, "outputFormat.outputPrintingType")))
				erreur("30300", string.Format("Le format d'impression outputFormat.outputPrintingType « {0} » est incorrect", _Texte(cmd, "outputFormat.outputPrintingType")));
			string[] champs = { "companyName", "line2", "zipCode", "city", "countryCode" };
			for (int i = 0; i < champs.Length; i++)
				requis("3020" + i, cmd, "", "letter.sender.address." + champs[i]);
			if (_Texte(cmd, "letter.addressee.address.lastName") == "" && _Texte(cmd, "letter.addressee.address.companyName") == "")
				erreur("30220", "Le champ letter.addressee.address.lastName ou letter.addressee.address.companyName est absent ou vide");
			for (int i = 1; i < champs.Length; i++)
				requis("3022" + i, cmd, "", "letter.addressee.address." + champs[i]);

			string pays = _Texte(cmd, "letter.addressee.address.countryCode").ToLowerInvariant();
			bool incluse = _Nombre(cmd, "letter.customsDeclarations.includeCustomsDeclarations") == 1;
			if (pays != "" && !_PaysSansDouane.Contains(pays) && !incluse)
				erreur("30400", string.Format("La déclaration en douane est obligatoire vers le pays {0} (letter.customsDeclarations.includeCustomsDeclarations = 1)", pays.ToUpperInvariant()));
			if (!incluse)
				return;
			JArray articles = cmd.SelectToken("letter.customsDeclarations.contents.article") as JArray;
			if (articles == null || articles.Count == 0)
				erreur("30401", "La déclaration en douane n'a aucun article (letter.customsDeclarations.contents.article)");
			for (int i = 0; articles != null && i < articles.Count; i++)
			{
				string nom = string.Format("letter.customsDeclarations.contents.article[{0}].", i);
				foreach (string champ in new[] { "description", "hsCode", "originCountry", "currency" })
					requis("30402", articles[i], nom, champ);
				foreach (string champ in new[] { "quantity", "weight", "value" })
					if (_Nombre(articles[i], champ) <= 0)
						erreur("30403", string.Format("Le champ {0}{1} doit être supérieur à 0", nom, champ));
			}
			requis("30404", cmd, "", "letter.customsDeclarations.contents.category.value");
		}

		/// <summary>Les lignes d'une adresse : nom (ou société), société, lignes 0 à 3, code postal et ville, pays.</summary>
		private static void _Adresse(StringBuilder texte, string titre, JToken adresse)
		{
			string nom = (_Texte(adresse, "lastName") + " " + _Texte(adresse, "firstName")).Trim();
			string societe = _Texte(adresse, "companyName");
			texte.AppendFormat("{0} : {1}\n", titre, nom != "" ? nom : societe);
			foreach (string ligne in new[] { nom != "" ? societe : "", _Texte(adresse, "line0"), _Texte(adresse, "line1"), _Texte(adresse, "line2"), _Texte(adresse, "line3") })
				if (ligne != "")
					texte.AppendFormat("  {0}\n", ligne);
			texte.AppendFormat("  {0} {1}\n  {2}\n", _Texte(adresse, "zipCode"), _Texte(adresse, "city"), _Texte(adresse, "countryCode"));
		}

		private static string _Etiquette(JObject cmd, string colis)
		{
			StringBuilder texte = new StringBuilder("COLISSIMO - Étiquette (remplaçant)\n");
			texte.AppendFormat("Colis : {0}\nProduit : {1}\n", colis, _Texte(cmd, "letter.service.productCode"));
			texte.AppendFormat("Format : {0} ({1} x {2})\n", _Texte(cmd, "outputFormat.outputPrintingType"), _Texte(cmd, "outputFormat.x"), _Texte(cmd, "outputFormat.y"));
			texte.AppendFormat(CultureInfo.InvariantCulture, "Poids : {0} kg\nCommande : {1}\nDate de dépôt : {2}\n", _Nombre(cmd, "letter.parcel.weight"),
				_Texte(cmd, "letter.service.orderNumber"), _Texte(cmd, "letter.service.depositDate"));
			_Adresse(texte, "Expéditeur", cmd.SelectToken("letter.sender.address"));
			_Adresse(texte, "Destinataire", cmd.SelectToken("letter.addressee.address"));
			return texte.ToString();
		}

		private static string _CN23(JObject cmd, string colis)
		{
			StringBuilder texte = new StringBuilder("CN23 - Déclaration en douane (remplaçant)\n");
			texte.AppendFormat("Colis : {0}\nCatégorie : {1}\n", colis, _Texte(cmd, "letter.customsDeclarations.contents.category.value"));
			_Adresse(texte, "Expéditeur", cmd.SelectToken("letter.sender.address"));
			_Adresse(texte, "Destinataire", cmd.SelectToken("letter.addressee.address"));
			JToken[] articles = cmd.SelectToken("letter.customsDeclarations.contents.article").ToArray();
			Func<JToken, string, decimal> total = (article, champ) => _Nombre(article, "quantity") * _Nombre(article, champ);
			foreach (JToken article in articles)
				texte.AppendFormat(CultureInfo.InvariantCulture, "Article : {0} ; quantité {1} ; poids unitaire {2} kg ; valeur unitaire {3} {4} ; SH {5} ; origine {6} ; réf. {7}\n",
					_Texte(article, "description"), _Nombre(article, "quantity"), _Nombre(article, "weight"), _Nombre(article, "value"), _Texte(article, "currency"),
					_Texte(article, "hsCode"), _Texte(article, "originCountry"), _Texte(article, "artref"));
			texte.AppendFormat(CultureInfo.InvariantCulture, "Total : quantité {0} ; poids {1} kg ; valeur {2}\n", articles.Sum(a => _Nombre(a, "quantity")), articles.Sum(a => total(a, "weight")),
				string.Join(" + ", articles.GroupBy(a => _Texte(a, "currency")).Select(g => g.Sum(a => total(a, "value")).ToString(CultureInfo.InvariantCulture) + " " + g.Key)));
			return texte.ToString();
		}

		public void Dispose()
		{
			_Ecouteur.Close();
		}
	}
}
