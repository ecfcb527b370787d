// Remplaçant (stand-in) d'une boutique web GARVAREN : le serveur « <domaine>/core/io/ » vers lequel la
// réplication GARVAREN de Polaris (sydaZo.IPSIO) pousse ses données et duquel elle tire les demandes du site.
// Écrit d'après le code client du dépôt (PolarisGestion/sydaZo) :
//  - garvarenSite.SendToSite, ComputeSignature, ExtractBytes, ChangeExportKey (…/IPSIO/garvarenSite.cs) ;
//  - garvarenPopFromServer._Listen et Traitment (même fichier) ;
//  - PushMessage (GARVAREN/IcsIOs.cs) : data = base64([AES-CBC]([gzip](texte UTF-8))) ;
//  - garvarenPushToServer._Push, LoadRevisions, PrepareSyncing, FinishSyncing, _LoadConfig (GARVAREN/GARVARENEnvoi.cs) ;
//  - garvarenPusher.CompletePushMessage (Solution/sydaZo/IPSIO/GARVARENPushers/garvarenPusher.cs).
// Il écoute sur 127.0.0.1 seulement, en http (le client ne chiffre en AES que sur http).

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
	/// <summary>
	/// Boutique web GARVAREN en mémoire : vérifie le jeton de chaque requête, décode les « push », garde les
	/// enregistrements par table (garvarenName), répond OK / KOK / NEW CHALLENGE / RELOAD comme le client l'attend,
	/// sert « pop » avec les demandes mises en file et les retire sur « confirm ».
	/// </summary>
	public class GarvarenShop : IDisposable
	{
		/// <summary>
		/// Tables dont la clef est faite des deux premières valeurs d'une ligne (garvarenPusherArticle.GetPKNb() = 2).
		/// </summary>
		private static readonly string[] _TablesClefDouble = { "article" };

		/// <summary>
		/// La table gardée par « prepareFullPush » méthode 1 (données seules) : le pusher garvarenPusherConfig.
		/// </summary>
		private const string _TableConfig = "config";

		private const string _Chemin = "/core/io/";
		private const string _ValeurNulle = "(DBNULL)";
		private static readonly Encoding _Utf8 = new UTF8Encoding(false);

		private readonly string _AuthId;
		private readonly string _LicenceId;
		private readonly byte[] _CleAES;
		private readonly object _Verrou = new object();
		private readonly HttpListener _Ecouteur;
		private readonly Thread _Fil;
		private volatile bool _Arret;

		// Clefs de signature : export (push et consorts), import (pop, confirm) ; "" au départ comme chez le client.
		private string _CleExport = "";
		private string _CleImport = "";
		private string _ChallengeAPublier;
		private bool _ReloadAPublier;

		private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _Enregistrements = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
		private readonly Dictionary<string, string> _Revisions = new Dictionary<string, string>();
		private readonly Dictionary<string, SortedSet<long>> _Demandes = new Dictionary<string, SortedSet<long>>();
		private readonly List<string> _Actions = new List<string>();
		private readonly List<MessagePop> _FilePop = new List<MessagePop>();
		private int _CompteurPop;

		private class MessagePop
		{
			public string Tag;
			public string Xml;
			public int Nombre;
		}

		private class Ligne
		{
			public string Table;
			public bool Supprimee;
			public string Clef;
			public string PremiereValeur;
			public Dictionary<string, string> Champs;
		}

		/// <summary>
		/// Démarre la boutique sur http://127.0.0.1:{port}/ (port 0 : un port libre). authId et licenceId sont ceux
		/// que le client met dans ses jetons (si_site.auth_id et la licence de Polaris).
		/// </summary>
		public GarvarenShop(int port, string authId, string licenceId)
		{
			_AuthId = authId ?? "";
			_LicenceId = licenceId ?? "";
			// La clef AES du client : les 16 premiers octets UTF-8 de auth_id (_LoadConfig) ; le client refuse un auth_id plus court.
			byte[] octetsAuth = _Utf8.GetBytes(_AuthId);
			if (octetsAuth.Length >= 16)
				_CleAES = octetsAuth.Take(16).ToArray();

			HttpListenerException derniere = null;
			for (int essai = 0; essai < 10 && _Ecouteur == null; essai++)
			{
				int choisi = port != 0 ? port : PortLibre();
				HttpListener ecouteur = new HttpListener();
				ecouteur.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", choisi));
				try
				{
					ecouteur.Start();
					_Ecouteur = ecouteur;
					Port = choisi;
				}
				catch (HttpListenerException e)
				{
					derniere = e;
					ecouteur.Close();
					if (port != 0)
						break;
				}
			}
			if (_Ecouteur == null)
				throw new InvalidOperationException("La boutique GARVAREN (remplaçant) n'a pas pu écouter sur le port " + port, derniere);

			_Fil = new Thread(_Ecouter);
			_Fil.IsBackground = true;
			_Fil.Name = "GARVAREN (remplaçant)";
			_Fil.Start();
		}

		/// <summary>
		/// Le port d'écoute.
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// L'adresse de la boutique (à mettre dans si_site.main_domain_name) ; le client y ajoute « core/io/ ».
		/// </summary>
		public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

		/// <summary>
		/// La clef de challenge courante du sens export (celle qui signe push, revisionsList… et donne le vecteur AES).
		/// </summary>
		public string ExportKey { get { lock (_Verrou) return _CleExport; } }

		/// <summary>
		/// Les appels prepareFullPush (« prepareFullPush:0 », « prepareFullPush:1 ») et finishFullPush (« finishFullPush »), dans l'ordre.
		/// </summary>
		public IReadOnlyList<string> Actions { get { lock (_Verrou) return _Actions.ToArray(); } }

		/// <summary>
		/// Le nombre de messages pop en file (servis ou non), pas encore confirmés.
		/// </summary>
		public int PopQueueCount { get { lock (_Verrou) return _FilePop.Count; } }

		/// <summary>
		/// Copie des enregistrements reçus pour une table (garvarenName) : clef → (nom du champ → valeur, null pour (DBNULL)).
		/// La clef est la première valeur de la ligne ; pour « article », « no_critmod-no_libtaille ».
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> Records(string garvarenName)
		{
			lock (_Verrou)
			{
				Dictionary<string, Dictionary<string, string>> copie = new Dictionary<string, Dictionary<string, string>>();
				Dictionary<string, Dictionary<string, string>> table;
				if (_Enregistrements.TryGetValue(garvarenName, out table))
				{
					foreach (KeyValuePair<string, Dictionary<string, string>> enr in table)
						copie.Add(enr.Key, new Dictionary<string, string>(enr.Value));
				}
				return copie;
			}
		}

		/// <summary>
		/// Le site réclame ces enregistrements : les push suivants sont refusés par « KOK (table:id,id) » tant que des lignes
		/// portant ces clefs (première valeur de la ligne) ne sont pas arrivées.
		/// </summary>
		public void Request(string garvarenName, params long[] ids)
		{
			if (string.IsNullOrEmpty(garvarenName))
				throw new ArgumentException("garvarenName");
			lock (_Verrou)
			{
				SortedSet<long> demandes;
				if (!_Demandes.TryGetValue(garvarenName, out demandes))
				{
					demandes = new SortedSet<long>();
					_Demandes.Add(garvarenName, demandes);
				}
				foreach (long id in ids)
					demandes.Add(id);
				if (demandes.Count == 0)
					_Demandes.Remove(garvarenName);
			}
		}

		/// <summary>
		/// La prochaine requête du sens export est répondue « NEW CHALLENGE\n{key} », et key devient la clef courante.
		/// Le client en tire le vecteur AES (ExtractBytes(key, 16)) : il faut au moins 16 octets UTF-8.
		/// </summary>
		public void NewChallenge(string key)
		{
			if (key == null || _Utf8.GetByteCount(key) < 16)
				throw new ArgumentException("La clef de challenge doit faire au moins 16 octets UTF-8 (garvarenSite.ExtractBytes).", "key");
			if (key.IndexOf('\n') >= 0)
				throw new ArgumentException("La clef de challenge ne doit pas contenir de saut de ligne.", "key");
			lock (_Verrou)
				_ChallengeAPublier = key;
		}

		/// <summary>
		/// La prochaine requête du sens export est répondue « RELOAD\n » (le client relit alors revisionsList).
		/// </summary>
		public void Reload()
		{
			lock (_Verrou)
				_ReloadAPublier = true;
		}

		/// <summary>
		/// Met en file un message SOAPMsg (XML) que « pop » servira, jusqu'à sa confirmation.
		/// </summary>
		public void QueuePop(string soapMsgXml)
		{
			if (soapMsgXml == null)
				throw new ArgumentNullException("soapMsgXml");
			MessagePop message = new MessagePop();
			message.Xml = soapMsgXml;
			message.Nombre = _CompterDemandes(soapMsgXml);
			lock (_Verrou)
			{
				_CompteurPop++;
				message.Tag = "pop" + _CompteurPop;
				_FilePop.Add(message);
			}
		}

		public void Dispose()
		{
			if (_Arret)
				return;
			_Arret = true;
			try
			{
				_Ecouteur.Stop();
				_Ecouteur.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			if (_Fil != Thread.CurrentThread)
				_Fil.Join(5000);
		}

		#region Écoute HTTP

		/// <summary>
		/// Un port libre de 127.0.0.1 (pour les remplaçants démarrés sur le port 0).
		/// </summary>
		internal static int PortLibre()
		{
			TcpListener essai = new TcpListener(IPAddress.Loopback, 0);
			essai.Start();
			int port = ((IPEndPoint)essai.LocalEndpoint).Port;
			essai.Stop();
			return port;
		}

		private void _Ecouter()
		{
			while (!_Arret)
			{
				HttpListenerContext contexte;
				try
				{
					contexte = _Ecouteur.GetContext();
				}
				catch (Exception)
				{
					if (_Arret)
						return;
					continue;
				}
				try
				{
					_Traiter(contexte);
				}
				catch (Exception e)
				{
					Console.WriteLine("[GARVAREN] erreur interne : {0}", e.Message);
					try
					{
						contexte.Response.StatusCode = 500;
						contexte.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void _Traiter(HttpListenerContext contexte)
		{
			HttpListenerRequest requete = contexte.Request;
			string chemin = requete.Url.AbsolutePath;
			if (!chemin.EndsWith("/"))
				chemin += "/";
			if (!string.Equals(chemin, _Chemin, StringComparison.OrdinalIgnoreCase))
			{
				Console.WriteLine("[GARVAREN] {0} {1} -> 404", requete.HttpMethod, requete.Url.AbsolutePath);
				_Ecrire(contexte, 404, "");
				return;
			}

			// HttpClient.TestsRedirections envoie un HEAD sur l'adresse : pas de redirection ici.
			if (requete.HttpMethod == "HEAD")
			{
				Console.WriteLine("[GARVAREN] HEAD {0} -> 200", requete.Url.AbsolutePath);
				_Ecrire(contexte, 200, "");
				return;
			}

			Dictionary<string, string> champs = _DecoderFormulaire(requete.Url.Query.TrimStart('?'));
			if (requete.HasEntityBody)
			{
				string corps;
				using (StreamReader lecteur = new StreamReader(requete.InputStream, _Utf8))
					corps = lecteur.ReadToEnd();
				foreach (KeyValuePair<string, string> champ in _DecoderFormulaire(corps))
					champs[champ.Key] = champ.Value;
			}

			string action = _Lire(champs, "action");
			string journal;
			string reponse;
			lock (_Verrou)
				reponse = _Repondre(action, champs, out journal);

			int finCode = reponse.IndexOf('\n');
			string code = finCode >= 0 ? reponse.Substring(0, finCode) : reponse;
			if (code == "KO" || code == "KOK")
				code = reponse.Replace("\n", " ").Trim();
			if (code.Length > 200)
				code = code.Substring(0, 200) + "…";
			Console.WriteLine("[GARVAREN] {0} {1}{2} -> {3}", requete.HttpMethod, action ?? "(sans action)", journal == "" ? "" : " " + journal, code);
			_Ecrire(contexte, 200, reponse);
		}

		private static void _Ecrire(HttpListenerContext contexte, int statut, string texte)
		{
			byte[] octets = _Utf8.GetBytes(texte);
			contexte.Response.StatusCode = statut;
			contexte.Response.ContentType = "text/plain; charset=utf-8";
			contexte.Response.ContentLength64 = octets.Length;
			if (contexte.Request.HttpMethod != "HEAD" && octets.Length > 0)
				contexte.Response.OutputStream.Write(octets, 0, octets.Length);
			contexte.Response.Close();
		}

		/// <summary>
		/// Décode application/x-www-form-urlencoded (WebClient.UploadValues) ou une chaîne de requête : « + » est un espace,
		/// %XX un octet, le tout en UTF-8.
		/// </summary>
		private static Dictionary<string, string> _DecoderFormulaire(string texte)
		{
			Dictionary<string, string> resultat = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(texte))
				return resultat;
			foreach (string paire in texte.Split('&'))
			{
				if (paire == "")
					continue;
				int egal = paire.IndexOf('=');
				string nom = _DecoderUrl(egal >= 0 ? paire.Substring(0, egal) : paire);
				string valeur = egal >= 0 ? _DecoderUrl(paire.Substring(egal + 1)) : "";
				resultat[nom] = valeur;
			}
			return resultat;
		}

		private static string _DecoderUrl(string texte)
		{
			List<byte> octets = new List<byte>(texte.Length);
			for (int i = 0; i < texte.Length; i++)
			{
				char c = texte[i];
				if (c == '+')
					octets.Add((byte)' ');
				else if (c == '%' && i + 2 < texte.Length && _EstHexa(texte[i + 1]) && _EstHexa(texte[i + 2]))
				{
					octets.Add(Convert.ToByte(texte.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
					octets.AddRange(_Utf8.GetBytes(c.ToString()));
			}
			return _Utf8.GetString(octets.ToArray());
		}

		private static bool _EstHexa(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		private static string _Lire(Dictionary<string, string> champs, string nom)
		{
			string valeur;
			return champs.TryGetValue(nom, out valeur) ? valeur : null;
		}

		#endregion

		#region Protocole

		/// <summary>
		/// Le jeton du client (garvarenSite.ComputeSignature) : MD5 en hexadécimal minuscule du texte
		/// Clef + Données + Action + LicenceID + AuthID, écrit en UTF-8 sans BOM (StreamWriter par défaut).
		/// </summary>
		private string _Signature(string cle, string action, string donnees)
		{
			byte[] texte = _Utf8.GetBytes(cle + donnees + action + _LicenceId + _AuthId);
			using (MD5 md5 = MD5.Create())
			{
				byte[] empreinte = md5.ComputeHash(texte);
				StringBuilder hexa = new StringBuilder(empreinte.Length * 2);
				foreach (byte octet in empreinte)
					hexa.Append(octet.ToString("x2"));
				return hexa.ToString();
			}
		}

		/// <summary>
		/// Les premiers octets UTF-8 (sans BOM) d'une clef, comme garvarenSite.ExtractBytes.
		/// </summary>
		private static byte[] _ExtraireOctets(string source, int longueur)
		{
			byte[] octets = _Utf8.GetBytes(source);
			byte[] resultat = new byte[longueur];
			Array.Copy(octets, resultat, longueur);
			return resultat;
		}

		private static string _NouvelleCle()
		{
			byte[] alea = new byte[16];
			using (RandomNumberGenerator generateur = RandomNumberGenerator.Create())
				generateur.GetBytes(alea);
			return string.Concat(alea.Select(o => o.ToString("x2")));
		}

		// Appelé sous _Verrou.
		private string _Repondre(string action, Dictionary<string, string> champs, out string journal)
		{
			journal = "";
			if (string.IsNullOrEmpty(action))
				return "KO\nNO ACTION";

			// pop et confirm sont signés avec la clef d'import, le reste avec la clef d'export ; seul push signe ses données.
			bool import = action == "pop" || action == "confirm";
			string donnees = action == "push" ? (_Lire(champs, "data") ?? "") : "";
			string attendu = _Signature(import ? _CleImport : _CleExport, action, donnees);
			if (_Lire(champs, "token") != attendu)
			{
				// un client qui n'a pas encore de challenge (un serveur redémarré) signe avec la clef vide : on lui en publie un
				if (import || _Lire(champs, "token") != _Signature("", action, donnees))
					return "KO\nBAD TOKEN";
				_CleExport = _NouvelleCle();
				journal = "(client sans challenge)";
				return "NEW CHALLENGE\n" + _CleExport;
			}

			// Les réponses demandées par le test ne concernent que le sens export (le fil pop a sa propre clef).
			if (!import)
			{
				if (_ChallengeAPublier != null)
				{
					_CleExport = _ChallengeAPublier;
					_ChallengeAPublier = null;
					return "NEW CHALLENGE\n" + _CleExport;
				}
				if (_ReloadAPublier)
				{
					_ReloadAPublier = false;
					return "RELOAD\n";
				}
			}

			switch (action)
			{
				case "push":
					return _Pousser(champs, donnees, out journal);

				case "revisionsList":
				{
					StringBuilder reponse = new StringBuilder("OK\n");
					foreach (KeyValuePair<string, string> revision in _Revisions)
						reponse.Append(revision.Key).Append(':').Append(revision.Value).Append('\n');
					journal = string.Format("({0} révision(s))", _Revisions.Count);
					return reponse.ToString();
				}

				case "prepareFullPush":
				{
					string methode = _Lire(champs, "method");
					journal = "method=" + methode;
					if (methode != "0" && methode != "1")
						return "KO\nBAD METHOD";
					// 0 : synchronisation totale ; 1 : données seules, la configuration du site reste.
					foreach (string table in _Enregistrements.Keys.ToList())
					{
						if (methode == "0" || table != _TableConfig)
							_Enregistrements.Remove(table);
					}
					foreach (string table in _Revisions.Keys.ToList())
					{
						if (methode == "0" || table != _TableConfig)
							_Revisions.Remove(table);
					}
					_Actions.Add("prepareFullPush:" + methode);
					return "OK\n";
				}

				case "finishFullPush":
					_Actions.Add("finishFullPush");
					return "OK\n";

				case "pop":
				{
					if (_FilePop.Count == 0)
						return "OK\n0\n";
					// servi, il passe en fin de file : un message qui échoue chez le client ne bloque pas les suivants
					MessagePop message = _FilePop[0];
					_FilePop.RemoveAt(0);
					_FilePop.Add(message);
					journal = string.Format("{0} demande(s), tag {1}", message.Nombre, message.Tag);
					return string.Format("OK\n{0}\n{1}\n{2}", message.Nombre, message.Tag, message.Xml);
				}

				case "confirm":
				{
					string tag = _Lire(champs, "tag");
					journal = "tag " + tag;
					int retire = _FilePop.RemoveAll(m => m.Tag == tag);
					if (retire == 0)
						return "KO\nUNKNOWN TAG";
					return "CONFIRMED\n";
				}

				default:
					return "KO\nUNKNOWN ACTION " + action;
			}
		}

		// Appelé sous _Verrou.
		private string _Pousser(Dictionary<string, string> champs, string donnees, out string journal)
		{
			journal = "";
			int opt = 0;
			string texteOpt = _Lire(champs, "opt");
			if (texteOpt != null && !int.TryParse(texteOpt, out opt))
				return "KO\nBAD OPT";
			journal = "opt=" + opt;

			// Le client chiffre avec le vecteur de son fournisseur AES : aléatoire (Rijndael.Create) tant qu'aucun
			// challenge n'a été publié, donc indéchiffrable ici ; on publie un challenge et le client renvoie.
			if ((opt & 0x02) != 0 && _CleExport == "" && _CleAES != null)
			{
				_CleExport = _NouvelleCle();
				journal += " (chiffré avant tout challenge)";
				return "NEW CHALLENGE\n" + _CleExport;
			}

			string texte;
			try
			{
				byte[] octets = Convert.FromBase64String(donnees);
				if ((opt & 0x02) != 0)
				{
					if (_CleAES == null)
						throw new InvalidDataException("auth_id de moins de 16 octets");
					using (Rijndael aes = Rijndael.Create())
					{
						aes.Mode = CipherMode.CBC;
						aes.Padding = PaddingMode.PKCS7;
						aes.Key = _CleAES;
						aes.IV = _ExtraireOctets(_CleExport, 16);
						using (ICryptoTransform dechiffreur = aes.CreateDecryptor())
							octets = dechiffreur.TransformFinalBlock(octets, 0, octets.Length);
					}
				}
				if ((opt & 0x01) != 0)
				{
					using (MemoryStream sortie = new MemoryStream())
					{
						using (GZipStream gzip = new GZipStream(new MemoryStream(octets), CompressionMode.Decompress))
							gzip.CopyTo(sortie);
						octets = sortie.ToArray();
					}
				}
				texte = _Utf8.GetString(octets);
				if (texte.Length > 0 && texte[0] == '\uFEFF')
					texte = texte.Substring(1);
			}
			catch (Exception e)
			{
				journal += " (" + e.GetType().Name + ")";
				return "KO\nBAD DECODE";
			}

			List<Ligne> lignes;
			List<KeyValuePair<string, string>> revisions;
			try
			{
				_Analyser(texte, out lignes, out revisions);
			}
			catch (Exception e)
			{
				journal += " (" + e.Message + ")";
				return "KO\nBAD XML " + e.Message.Replace("\n", " ");
			}

			journal += " " + _Resumer(lignes, revisions);

			// Les lignes arrivées satisfont les demandes du site, qu'il garde ou non le message.
			foreach (Ligne ligne in lignes)
			{
				SortedSet<long> demandes;
				long id;
				if (_Demandes.TryGetValue(ligne.Table, out demandes) && long.TryParse(ligne.PremiereValeur, out id))
				{
					demandes.Remove(id);
					if (demandes.Count == 0)
						_Demandes.Remove(ligne.Table);
				}
			}
			if (_Demandes.Count > 0)
			{
				// Il manque des données au site : il refuse le message, le client envoie les enregistrements demandés puis le renvoie.
				StringBuilder kok = new StringBuilder("KOK\n");
				foreach (KeyValuePair<string, SortedSet<long>> demande in _Demandes)
					kok.AppendFormat("({0}:{1})", demande.Key, string.Join(",", demande.Value));
				return kok.ToString();
			}

			foreach (Ligne ligne in lignes)
			{
				Dictionary<string, Dictionary<string, string>> table;
				if (!_Enregistrements.TryGetValue(ligne.Table, out table))
				{
					table = new Dictionary<string, Dictionary<string, string>>();
					_Enregistrements.Add(ligne.Table, table);
				}
				if (ligne.Supprimee)
					table.Remove(ligne.Clef);
				else
					table[ligne.Clef] = ligne.Champs;
			}
			foreach (KeyValuePair<string, string> revision in revisions)
				_Revisions[revision.Key] = revision.Value;
			return "OK\n";
		}

		/// <summary>
		/// Lit « &lt;revisions&gt;&lt;revision id="{ticks}-{id}"&gt;&lt;{table}[ trash="1"]&gt;&lt;{champ}&gt;valeur&lt;/{champ}&gt;…&lt;/{table}&gt;…&lt;/revision&gt;&lt;/revisions&gt; ».
		/// revisions : (table, dernière révision non vide reçue pour elle), dans l'ordre du message.
		/// </summary>
		private static void _Analyser(string texte, out List<Ligne> lignes, out List<KeyValuePair<string, string>> revisions)
		{
			lignes = new List<Ligne>();
			revisions = new List<KeyValuePair<string, string>>();

			XmlReaderSettings reglages = new XmlReaderSettings();
			reglages.CheckCharacters = false;
			reglages.DtdProcessing = DtdProcessing.Prohibit;
			XDocument document;
			using (XmlReader lecteur = XmlReader.Create(new StringReader(texte), reglages))
				document = XDocument.Load(lecteur, LoadOptions.PreserveWhitespace);

			if (document.Root == null || document.Root.Name.LocalName != "revisions")
				throw new InvalidDataException("racine <revisions> attendue");

			foreach (XElement revision in document.Root.Elements())
			{
				if (revision.Name.LocalName != "revision")
					throw new InvalidDataException("élément <" + revision.Name.LocalName + "> inattendu dans <revisions>");
				string tag = (string)revision.Attribute("id") ?? "";
				int barre = tag.IndexOf('|');
				if (barre >= 0)
					tag = tag.Substring(0, barre);

				List<string> tablesDeLaRevision = new List<string>();
				foreach (XElement element in revision.Elements())
				{
					Ligne ligne = new Ligne();
					ligne.Table = element.Name.LocalName;
					ligne.Supprimee = (string)element.Attribute("trash") == "1";
					ligne.Champs = new Dictionary<string, string>();
					List<string> valeurs = new List<string>();
					foreach (XElement champ in element.Elements())
					{
						string valeur = champ.Value == _ValeurNulle ? null : champ.Value;
						ligne.Champs[champ.Name.LocalName] = valeur;
						valeurs.Add(valeur ?? _ValeurNulle);
					}
					int nbClef = _TablesClefDouble.Contains(ligne.Table) ? 2 : 1;
					if (valeurs.Count < nbClef)
						throw new InvalidDataException("ligne <" + ligne.Table + "> sans sa clef");
					ligne.Clef = string.Join("-", valeurs.Take(nbClef));
					ligne.PremiereValeur = valeurs[0];
					lignes.Add(ligne);
					if (!tablesDeLaRevision.Contains(ligne.Table))
						tablesDeLaRevision.Add(ligne.Table);
				}

				// La révision « 0 » (vide) est celle des envois complémentaires (KOK) : elle ne fait pas avancer le pusher.
				if (tag != "" && tag != "0")
				{
					foreach (string table in tablesDeLaRevision)
						revisions.Add(new KeyValuePair<string, string>(table, tag));
				}
			}
		}

		private static string _Resumer(List<Ligne> lignes, List<KeyValuePair<string, string>> revisions)
		{
			List<string> parties = new List<string>();
			foreach (IGrouping<string, Ligne> groupe in lignes.GroupBy(l => l.Table))
			{
				int supprimees = groupe.Count(l => l.Supprimee);
				string partie = string.Format("{0}: {1} ligne(s)", groupe.Key, groupe.Count());
				if (supprimees > 0)
					partie += string.Format(" dont {0} suppr.", supprimees);
				string revision = revisions.Where(r => r.Key == groupe.Key).Select(r => r.Value).LastOrDefault();
				if (revision != null)
					partie += " rév. " + revision;
				parties.Add(partie);
			}
			return parties.Count == 0 ? "(vide)" : string.Join(", ", parties);
		}

		/// <summary>
		/// Le nombre de demandes d'un SOAPMsg (les éléments sous &lt;Requests&gt;), au moins 1 : « 0 » veut dire « rien » pour le client.
		/// </summary>
		private static int _CompterDemandes(string xml)
		{
			try
			{
				XDocument document = XDocument.Parse(xml);
				XElement demandes = document.Root == null ? null : document.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Requests");
				int nombre = demandes == null ? 0 : demandes.Elements().Count();
				return Math.Max(1, nombre);
			}
			catch (XmlException)
			{
				return 1;
			}
		}

		#endregion
	}
}
