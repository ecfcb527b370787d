// Remplaçant (stand-in) d'une boutique PrestaShop : son service web XML (« <boutique>/api/… », le « Webservice » de
// PrestaShop) que le pont historique de Polaris (sydaZo.PrestaShop.PrestaShopWebService) interroge et alimente.
// Écrit d'après le code client du dépôt (PolarisGestion/sydaZo) :
//  - le constructeur de PrestaShopWebService (iCatalog/RalrifenRep_iCatalog/PrestaShop/PrestaShopWebService.cs) :
//    GET {URL} qui doit porter l'en-tête PSWS-Version, GET {URL}/ERRORTEST dont le corps d'erreur est lu, puis GET {URL}
//    lu comme la liste des droits (<prestashop><api><RESSOURCE get= put= post= head= delete=/>…) et comparé aux droits exigés ;
//  - ReadValues et ReadURL (même fichier) : GET {URL}{ressource}/?display=[c1,c2]&filter[…]=…&sort=[…]&limit=…, réponse
//    <prestashop><{ressources}><{singulier}><c1>…</c1>… lue élément par élément ;
//  - les types de valeurs sydaZo/PrestaShop/Types/*.cs : textes, CDATA (dates), champs traduits
//    <champ><language id="N">…</language></champ>, associations <categories><category><id>N</id></category></categories>,
//    <order_rows><order_row><id>…<product_id>…<product_attribute_id>…<product_quantity>…<product_price>….
// Les filtres du client (FilterRange, FilterValues, DateFilterRange) ne sont pas encore dans l'arbre : la syntaxe acceptée
// est celle que documente PrestaShop (filter[c]=[v], [a|b], [de,à] avec date=1 pour date_add/date_upd, >[v], <[v], ![v],
// %[v]%, sort=[c_ASC,c2_DESC], limit=n ou limit=début,n).
// Il répond aussi au module PolarisLink (index.php?fc=module&module=polarislink&controller=…), voir sa région.
// Il écoute sur 127.0.0.1 seulement, en http, et exige l'authentification HTTP Basic de PrestaShop : la clef d'API comme
// utilisateur, mot de passe vide (ou ws_key=clef dans la requête).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
	/// <summary>
	/// Boutique PrestaShop en mémoire, vue par son service web XML : ressources (products, combinations, orders…) gardées
	/// élément par élément, servies en GET avec display / filter / sort / limit, modifiées par PUT, POST et DELETE comme
	/// PrestaShop le fait ; API d'images des produits (images/products/{id}).
	/// </summary>
	public class PrestaShopShop : IDisposable
	{
		private const string _Chemin = "/api";
		private const string _Royaume = "Welcome to PrestaShop Webservice, please enter the authentication key as the login. No password required.";
		private static readonly XNamespace _Xlink = "http://www.w3.org/1999/xlink";
		private static readonly Encoding _Utf8 = new UTF8Encoding(false);
		private static readonly Encoding _Latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// Les ressources listées par GET /api/ : celles dont le constructeur du client vérifie les droits (PSWS:277-311),
		/// celles qu'il utilise par ailleurs (specific_prices…) et quelques voisines (groups, shops…).
		/// </summary>
		private static readonly string[] _RessourcesDeBase =
		{
			"addresses", "carriers", "carts", "categories", "combinations", "configurations", "countries", "currencies",
			"customers", "groups", "images", "languages", "manufacturers", "order_details", "order_histories", "order_states",
			"orders", "price_ranges", "product_feature_values", "product_features", "product_option_values", "product_options",
			"product_suppliers", "products", "shops", "specific_prices", "states", "stock_availables", "stock_movement_reasons",
			"stock_movements", "suppliers", "tags", "tax_rule_groups", "tax_rules", "taxes", "zones"
		};

		/// <summary>
		/// Les noms d'élément (singuliers) de PrestaShop qui ne s'obtiennent pas en ôtant le « s » final.
		/// </summary>
		private static readonly Dictionary<string, string> _Singuliers = new Dictionary<string, string>
		{
			{ "addresses", "address" }, { "categories", "category" }, { "countries", "country" }, { "currencies", "currency" },
			{ "taxes", "tax" }, { "order_histories", "order_history" }, { "deliveries", "delivery" }, { "entities", "entity" },
			{ "order_slip", "order_slip" }, { "content_management_system", "content" }, { "search", "search" }
		};

		/// <summary>
		/// Les associations que PrestaShop met dans un élément complet, par ressource : (nom, élément d'un membre).
		/// Celles que lisent les Types du client : products (categories, tags, combinations, images), combinations
		/// (product_option_values, images), customers (groups), orders (order_rows), order_details (taxes).
		/// </summary>
		private static readonly Dictionary<string, string[][]> _AssociationsAttendues = new Dictionary<string, string[][]>
		{
			{ "products", new[] { new[] { "categories", "category" }, new[] { "images", "image" }, new[] { "combinations", "combination" }, new[] { "product_option_values", "product_option_value" }, new[] { "product_features", "product_feature" }, new[] { "tags", "tag" }, new[] { "stock_availables", "stock_available" } } },
			{ "combinations", new[] { new[] { "product_option_values", "product_option_value" }, new[] { "images", "image" } } },
			{ "customers", new[] { new[] { "groups", "group" } } },
			{ "orders", new[] { new[] { "order_rows", "order_row" } } },
			{ "order_details", new[] { new[] { "taxes", "tax" } } },
			{ "categories", new[] { new[] { "categories", "category" }, new[] { "products", "product" } } }
		};

		/// <summary>
		/// Valeurs par défaut que PrestaShop donne à la création (défauts des colonnes ou boutique du contexte), pour les
		/// champs sur lesquels le client filtre : un élément créé sans eux a ces valeurs.
		/// </summary>
		private static readonly Dictionary<string, string[][]> _ValeursParDefaut = new Dictionary<string, string[][]>
		{
			{ "addresses", new[] { new[] { "deleted", "0" } } },
			{ "customers", new[] { new[] { "deleted", "0" } } },
			{ "orders", new[] { new[] { "id_shop", "1" } } },
			{ "products", new[] { new[] { "quantity", "0" } } },
			{ "stock_availables", new[] { new[] { "id_product_attribute", "0" }, new[] { "id_shop", "1" } } },
			{ "specific_prices", new[] { new[] { "id_specific_price_rule", "0" } } }
		};

		/// <summary>
		/// Champs calculés par PrestaShop, refusés en écriture (« setter » faux : erreur 93) et gardés par un PUT qui ne les
		/// porte pas. quantity d'un produit n'est en lecture seule qu'à partir de 1.5 (les stocks passent par stock_availables).
		/// </summary>
		private static readonly Dictionary<string, string[]> _LectureSeule = new Dictionary<string, string[]>
		{
			{ "products", new[] { "manufacturer_name", "quantity", "position_in_category", "id_default_image" } }
		};

		/// <summary>
		/// Les ressources dont les objets PrestaShop ont date_add et date_upd (posés par ObjectModel::add / update).
		/// </summary>
		private static readonly HashSet<string> _AvecDateMaj = new HashSet<string>
		{
			"addresses", "carts", "categories", "customers", "customer_messages", "customer_threads", "manufacturers", "orders", "products", "stores", "suppliers"
		};

		/// <summary>
		/// Les ressources dont les objets n'ont que date_add.
		/// </summary>
		private static readonly HashSet<string> _AvecDateAjoutSeule = new HashSet<string>
		{
			"order_histories", "stock_movements", "order_carriers", "order_payments", "messages"
		};

		private readonly string _CleApi;
		private readonly string _Version;
		private readonly Version _VersionNum;
		private readonly object _Verrou = new object();
		private readonly HttpListener _Ecouteur;
		private readonly Thread _Fil;
		private volatile bool _Arret;

		private readonly Dictionary<string, Ressource> _Ressources = new Dictionary<string, Ressource>();
		private readonly Dictionary<long, SortedDictionary<long, Image>> _Images = new Dictionary<long, SortedDictionary<long, Image>>();
		private long _ProchaineImage = 1;
		private readonly List<string> _Requetes = new List<string>();
		private string _NomBoutique = "Boutique PrestaShop (remplaçant)";

		private class Ressource
		{
			public string Nom;
			public string Singulier;
			public bool Get = true, Put = true, Post = true, Head = true, Delete = true;
			public readonly SortedDictionary<long, Element> Elements = new SortedDictionary<long, Element>();
			public long ProchainId = 1;

			public bool Listee { get { return Get || Put || Post || Head || Delete; } }
		}

		/// <summary>
		/// Un élément : ses champs dans l'ordre d'arrivée, gardés comme reçus (texte, CDATA, &lt;language id=""&gt;…),
		/// et ses associations telles que reçues (null : aucune).
		/// </summary>
		private class Element
		{
			public long Id;
			public readonly List<XElement> Champs = new List<XElement>();
			public XElement Associations;

			public XElement Champ(string nom)
			{
				foreach (XElement champ in Champs)
					if (champ.Name.LocalName == nom)
						return champ;
				return null;
			}

			public void Definir(XElement champ)
			{
				for (int i = 0; i < Champs.Count; i++)
				{
					if (Champs[i].Name.LocalName == champ.Name.LocalName)
					{
						Champs[i] = champ;
						return;
					}
				}
				Champs.Add(champ);
			}

			public void DefinirTexte(string nom, string valeur)
			{
				Definir(new XElement(nom, new XCData(valeur ?? "")));
			}
		}

		private class Image
		{
			public long Id;
			public byte[] Octets;
			public string Type;
		}

		private class Reponse
		{
			public int Statut = 200;
			public byte[] Octets = new byte[0];
			public string Type = "text/xml;charset=utf-8";
			public string Resume = "";
			public bool Defi;
		}

		/// <summary>
		/// Une erreur rendue comme PrestaShop : statut HTTP, code d'erreur PrestaShop et message.
		/// </summary>
		private class ErreurPrestaShop : Exception
		{
			public readonly int Statut;
			public readonly int Code;

			public ErreurPrestaShop(int statut, int code, string message) : base(message)
			{
				Statut = statut;
				Code = code;
			}
		}

		/// <summary>
		/// Démarre la boutique sur http://127.0.0.1:{port}/api/ (port 0 : un port libre). apiKey est la clef du service web
		/// (utilisateur HTTP Basic, mot de passe vide) ; version est renvoyée dans l'en-tête PSWS-Version (ex. « 1.6.1.24 »).
		/// </summary>
		public PrestaShopShop(int port, string apiKey, string version)
		{
			if (string.IsNullOrEmpty(apiKey))
				throw new ArgumentException("La clef d'API ne peut pas être vide.", "apiKey");
			if (string.IsNullOrEmpty(version))
				throw new ArgumentException("La version PrestaShop ne peut pas être vide.", "version");
			_CleApi = apiKey;
			_Version = version;
			Version lue;
			_VersionNum = System.Version.TryParse(version, out lue) ? lue : new Version(1, 6);

			foreach (string nom in _RessourcesDeBase)
				_Ressource(nom, true);

			HttpListenerException derniere = null;
			for (int essai = 0; essai < 10 && _Ecouteur == null; essai++)
			{
				int choisi = port != 0 ? port : GarvarenShop.PortLibre();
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
				throw new InvalidOperationException("La boutique PrestaShop (remplaçant) n'a pas pu écouter sur le port " + port, derniere);

			_Fil = new Thread(_Ecouter);
			_Fil.IsBackground = true;
			_Fil.Name = "PrestaShop (remplaçant)";
			_Fil.Start();
		}

		/// <summary>
		/// Le port d'écoute.
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// L'adresse du service web, « /api/ » compris (c'est ce que le client attend dans _SpecificConfig.URL).
		/// </summary>
		public string Url { get { return string.Format("http://127.0.0.1:{0}/api/", Port); } }

		/// <summary>
		/// La version annoncée dans l'en-tête PSWS-Version.
		/// </summary>
		public string Version { get { return _Version; } }

		/// <summary>
		/// Le nom de boutique mis dans &lt;api shopName="…"&gt;.
		/// </summary>
		public string ShopName
		{
			get { lock (_Verrou) return _NomBoutique; }
			set { lock (_Verrou) _NomBoutique = value ?? ""; }
		}

		/// <summary>
		/// Les requêtes authentifiées reçues, dans l'ordre : « MÉTHODE chemin?requête » avec la requête décodée
		/// (ex. « GET /api/orders/?display=[id]&amp;sort=[id_DESC]&amp;limit=1 »). Les défis 401 n'y sont pas.
		/// </summary>
		public IReadOnlyList<string> Requests { get { lock (_Verrou) return _Requetes.ToArray(); } }

		/// <summary>
		/// Oublie les requêtes reçues.
		/// </summary>
		public void ClearRequests()
		{
			lock (_Verrou)
				_Requetes.Clear();
		}

		/// <summary>
		/// Ajoute ou remplace un élément d'une ressource, sans les effets de bord d'un POST (pas de stock_available créé).
		/// fields : nom du champ → valeur. « id » (facultatif) choisit l'identifiant, sinon le suivant est pris ; un élément
		/// de même id est remplacé. Une valeur qui commence par « &lt;language » est du XML (champ traduit, gardé tel quel) ;
		/// la clef « associations » prend le XML des associations (« &lt;categories&gt;&lt;category&gt;&lt;id&gt;2&lt;/id&gt;… »,
		/// avec ou sans l'élément &lt;associations&gt; englobant). Les autres valeurs sont du texte (servi en CDATA).
		/// Les champs absents reçoivent les défauts de PrestaShop (deleted=0, id_shop=1…) et date_add / date_upd l'heure
		/// courante quand la ressource les a. Une ressource inconnue est créée avec tous les droits. Rend l'id.
		/// </summary>
		public string Put(string resource, IDictionary<string, string> fields)
		{
			if (string.IsNullOrEmpty(resource))
				throw new ArgumentException("resource");
			if (resource == "images")
				throw new ArgumentException("Les images se déposent par POST images/products/{id} (API d'images).", "resource");
			if (fields == null)
				throw new ArgumentNullException("fields");
			XmlConvert.VerifyNCName(resource);

			Element element = new Element();
			long idDemande = 0;
			foreach (KeyValuePair<string, string> champ in fields)
			{
				if (champ.Key == "id")
				{
					if (!long.TryParse(champ.Value, NumberStyles.None, CultureInfo.InvariantCulture, out idDemande) || idDemande <= 0)
						throw new ArgumentException("id doit être un entier positif : " + champ.Value, "fields");
					continue;
				}
				XmlConvert.VerifyNCName(champ.Key);
				if (champ.Key == "associations")
				{
					element.Associations = _LireAssociations(champ.Value);
					continue;
				}
				string valeur = champ.Value ?? "";
				if (valeur.TrimStart().StartsWith("<language", StringComparison.Ordinal))
					element.Definir(new XElement(champ.Key, _LireFragment(valeur).Nodes()));
				else
					element.DefinirTexte(champ.Key, valeur);
			}

			lock (_Verrou)
			{
				Ressource ressource = _Ressource(resource, true);
				if (idDemande > 0)
				{
					element.Id = idDemande;
					if (idDemande >= ressource.ProchainId)
						ressource.ProchainId = idDemande + 1;
				}
				else
					element.Id = ressource.ProchainId++;
				_Defauts(ressource, element);
				string maintenant = _Maintenant();
				if (_AvecDateMaj.Contains(resource) || _AvecDateAjoutSeule.Contains(resource))
				{
					if (_Texte(element, "date_add") == "")
						element.DefinirTexte("date_add", maintenant);
				}
				if (_AvecDateMaj.Contains(resource) && _Texte(element, "date_upd") == "")
					element.DefinirTexte("date_upd", maintenant);
				ressource.Elements[element.Id] = element;
				return element.Id.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Les champs d'un élément (copie), ou null s'il n'existe pas. « id » y est ; un champ texte donne son texte, un
		/// champ traduit son XML intérieur tel que gardé (« &lt;language id="1"&gt;&lt;![CDATA[…]]&gt;&lt;/language&gt; ») ;
		/// « associations » (si l'élément en a reçu) donne le XML intérieur des associations reçues (sans celles que la
		/// boutique calcule : combinations d'un produit, order_rows d'une commande…).
		/// </summary>
		public Dictionary<string, string> Get(string resource, string id)
		{
			long numero;
			if (resource == null || !long.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out numero))
				return null;
			lock (_Verrou)
			{
				Ressource ressource;
				Element element;
				if (!_Ressources.TryGetValue(resource, out ressource) || !ressource.Elements.TryGetValue(numero, out element))
					return null;
				return _Copie(element);
			}
		}

		/// <summary>
		/// Tous les éléments d'une ressource (copies, comme Get), par id croissant ; vide si la ressource est inconnue.
		/// </summary>
		public List<Dictionary<string, string>> List(string resource)
		{
			lock (_Verrou)
			{
				Ressource ressource;
				if (resource == null || !_Ressources.TryGetValue(resource, out ressource))
					return new List<Dictionary<string, string>>();
				return ressource.Elements.Values.Select(_Copie).ToList();
			}
		}

		/// <summary>
		/// Le nombre d'éléments d'une ressource (0 si elle est inconnue).
		/// </summary>
		public int Count(string resource)
		{
			lock (_Verrou)
			{
				Ressource ressource;
				return resource != null && _Ressources.TryGetValue(resource, out ressource) ? ressource.Elements.Count : 0;
			}
		}

		/// <summary>
		/// La valeur d'un champ traduit pour une langue (texte de &lt;language id="langId"&gt;), null si l'élément, le champ
		/// ou la langue manque ; pour un champ non traduit, son texte.
		/// </summary>
		public string Localized(string resource, string id, string field, int langId)
		{
			long numero;
			if (resource == null || field == null || !long.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out numero))
				return null;
			lock (_Verrou)
			{
				Ressource ressource;
				Element element;
				if (!_Ressources.TryGetValue(resource, out ressource) || !ressource.Elements.TryGetValue(numero, out element))
					return null;
				XElement champ = element.Champ(field);
				if (champ == null)
					return null;
				if (!champ.Elements().Any())
					return champ.Value;
				XElement langue = champ.Elements().FirstOrDefault(l => l.Name.LocalName == "language" && (string)l.Attribute("id") == langId.ToString(CultureInfo.InvariantCulture));
				return langue == null ? null : langue.Value;
			}
		}

		/// <summary>
		/// Retire un élément, sans les suppressions en cascade d'un DELETE. Rend faux s'il n'existait pas.
		/// </summary>
		public bool Remove(string resource, string id)
		{
			long numero;
			if (resource == null || !long.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out numero))
				return false;
			lock (_Verrou)
			{
				Ressource ressource;
				return _Ressources.TryGetValue(resource, out ressource) && ressource.Elements.Remove(numero);
			}
		}

		/// <summary>
		/// Règle les droits de la clef sur une ressource (tous vrais par défaut). Une ressource sans aucun droit n'est plus
		/// listée par GET /api/ ; une méthode refusée répond 405 comme PrestaShop.
		/// </summary>
		public void SetRights(string resource, bool get, bool put, bool post, bool head, bool delete)
		{
			if (string.IsNullOrEmpty(resource))
				throw new ArgumentException("resource");
			XmlConvert.VerifyNCName(resource);
			lock (_Verrou)
			{
				Ressource ressource = _Ressource(resource, true);
				ressource.Get = get;
				ressource.Put = put;
				ressource.Post = post;
				ressource.Head = head;
				ressource.Delete = delete;
			}
		}

		/// <summary>
		/// Les ids des images d'un produit (déposées par POST images/products/{id}), dans l'ordre.
		/// </summary>
		public IReadOnlyList<string> ProductImageIds(string productId)
		{
			long produit;
			if (!long.TryParse(productId, NumberStyles.None, CultureInfo.InvariantCulture, out produit))
				return new string[0];
			lock (_Verrou)
			{
				SortedDictionary<long, Image> images;
				if (!_Images.TryGetValue(produit, out images))
					return new string[0];
				return images.Keys.Select(k => k.ToString(CultureInfo.InvariantCulture)).ToArray();
			}
		}

		/// <summary>
		/// Les octets d'une image de produit, ou null.
		/// </summary>
		public byte[] ProductImage(string productId, string imageId)
		{
			long produit, numero;
			if (!long.TryParse(productId, NumberStyles.None, CultureInfo.InvariantCulture, out produit) || !long.TryParse(imageId, NumberStyles.None, CultureInfo.InvariantCulture, out numero))
				return null;
			lock (_Verrou)
			{
				SortedDictionary<long, Image> images;
				Image image;
				if (!_Images.TryGetValue(produit, out images) || !images.TryGetValue(numero, out image))
					return null;
				return (byte[])image.Octets.Clone();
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
				// Chaque requête sur un fil du pool : un client qui garde une réponse ouverte n'en bloque pas d'autres.
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						_Traiter(contexte);
					}
					catch (Exception e)
					{
						Console.WriteLine("[PrestaShop] erreur interne : {0}", e.Message);
						try
						{
							contexte.Response.StatusCode = 500;
							contexte.Response.Close();
						}
						catch (Exception)
						{
						}
					}
				});
			}
		}

		private void _Traiter(HttpListenerContext contexte)
		{
			HttpListenerRequest requete = contexte.Request;
			byte[] corps = new byte[0];
			if (requete.HasEntityBody)
			{
				using (MemoryStream copie = new MemoryStream())
				{
					requete.InputStream.CopyTo(copie);
					corps = copie.ToArray();
				}
			}

			string brut = requete.RawUrl ?? "/";
			int interrogation = brut.IndexOf('?');
			string chemin = _DecoderUrl(interrogation >= 0 ? brut.Substring(0, interrogation) : brut, false);
			string texteRequete = interrogation >= 0 ? brut.Substring(interrogation + 1) : "";
			chemin = Regex.Replace(chemin, "/{2,}", "/");

			List<KeyValuePair<string, string>> parametres = _DecoderRequete(texteRequete);
			string methode = requete.HttpMethod.ToUpperInvariant();
			string surcharge = _Parametre(parametres, "ps_method");
			if (methode == "POST" && (surcharge == "PUT" || surcharge == "DELETE"))
				methode = surcharge;

			string journal = methode + " " + chemin + (texteRequete == "" ? "" : "?" + _DecoderUrl(texteRequete, true));
			if (chemin.EndsWith("/index.php") && _Parametre(parametres, "fc") == "module" && _Parametre(parametres, "module") == "polarislink")
			{
				_TraiterModule(contexte, methode, parametres, corps, journal);
				return;
			}
			Reponse reponse;
			if (!_Authentifie(requete.Headers["Authorization"], _Parametre(parametres, "ws_key")))
			{
				bool vide = string.IsNullOrEmpty(requete.Headers["Authorization"]) && _Parametre(parametres, "ws_key") == null;
				reponse = _ReponseErreur(401, vide ? 17 : 18, vide ? "Authentication key is empty" : "Invalid authentication key");
				reponse.Defi = true;
			}
			else
			{
				lock (_Verrou)
				{
					_Requetes.Add(journal);
					try
					{
						reponse = _Repondre(methode, chemin, parametres, corps, requete.ContentType);
					}
					catch (ErreurPrestaShop e)
					{
						reponse = _ReponseErreur(e.Statut, e.Code, e.Message);
					}
				}
			}

			string resume = reponse.Resume == "" ? "" : " " + reponse.Resume;
			if (resume.Length > 200)
				resume = resume.Substring(0, 200) + "…";
			Console.WriteLine("[PrestaShop] {0} -> {1}{2}", journal, reponse.Statut, resume);

			HttpListenerResponse sortie = contexte.Response;
			sortie.StatusCode = reponse.Statut;
			sortie.ContentType = reponse.Type;
			sortie.Headers.Add("PSWS-Version", _Version);
			sortie.Headers.Add("X-Powered-By", "PrestaShop Webservice");
			if (reponse.Defi)
				sortie.AddHeader("WWW-Authenticate", "Basic realm=\"" + _Royaume + "\"");
			sortie.ContentLength64 = reponse.Octets.Length;
			if (requete.HttpMethod != "HEAD" && reponse.Octets.Length > 0)
				sortie.OutputStream.Write(reponse.Octets, 0, reponse.Octets.Length);
			sortie.Close();
		}

		/// <summary>
		/// HTTP Basic : utilisateur = clef d'API, mot de passe vide ; ou ws_key=clef dans la requête (accepté par PrestaShop).
		/// </summary>
		private bool _Authentifie(string entete, string wsKey)
		{
			if (wsKey != null)
				return wsKey == _CleApi;
			if (entete == null || !entete.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return false;
			string decode;
			try
			{
				decode = _Utf8.GetString(Convert.FromBase64String(entete.Substring(6).Trim()));
			}
			catch (FormatException)
			{
				return false;
			}
			int deuxPoints = decode.IndexOf(':');
			string utilisateur = deuxPoints >= 0 ? decode.Substring(0, deuxPoints) : decode;
			string motDePasse = deuxPoints >= 0 ? decode.Substring(deuxPoints + 1) : "";
			return utilisateur == _CleApi && motDePasse == "";
		}

		/// <summary>
		/// Décode une chaîne de requête comme PHP : paires « nom=valeur » séparées par &amp;, « + » est un espace, %XX un
		/// octet UTF-8. Une valeur répétée remplace la précédente (comme $_GET).
		/// </summary>
		private static List<KeyValuePair<string, string>> _DecoderRequete(string texte)
		{
			List<KeyValuePair<string, string>> resultat = new List<KeyValuePair<string, string>>();
			if (string.IsNullOrEmpty(texte))
				return resultat;
			foreach (string paire in texte.Split('&'))
			{
				if (paire == "")
					continue;
				int egal = paire.IndexOf('=');
				string nom = _DecoderUrl(egal >= 0 ? paire.Substring(0, egal) : paire, true);
				string valeur = egal >= 0 ? _DecoderUrl(paire.Substring(egal + 1), true) : "";
				resultat.RemoveAll(p => p.Key == nom);
				resultat.Add(new KeyValuePair<string, string>(nom, valeur));
			}
			return resultat;
		}

		private static string _Parametre(List<KeyValuePair<string, string>> parametres, string nom)
		{
			foreach (KeyValuePair<string, string> parametre in parametres)
				if (parametre.Key == nom)
					return parametre.Value;
			return null;
		}

		private static string _DecoderUrl(string texte, bool plusEstEspace)
		{
			List<byte> octets = new List<byte>(texte.Length);
			for (int i = 0; i < texte.Length; i++)
			{
				char c = texte[i];
				if (c == '+' && plusEstEspace)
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

		#endregion

		#region Aiguillage

		// Appelé sous _Verrou.
		private Reponse _Repondre(string methode, string chemin, List<KeyValuePair<string, string>> parametres, byte[] corps, string typeCorps)
		{
			string format = _Parametre(parametres, "output_format") ?? _Parametre(parametres, "io_format");
			// Real PrestaShop also serves JSON when output_format=JSON is asked for. Here every
			// format other than XML is refused with a 400 error.
			if (format != null && !string.Equals(format, "XML", StringComparison.OrdinalIgnoreCase))
				throw new ErreurPrestaShop(400, 20, "Le remplaçant ne sert que du XML (output_format=" + format + ")");

			if (chemin != _Chemin && !chemin.StartsWith(_Chemin + "/", StringComparison.Ordinal))
				throw new ErreurPrestaShop(404, 22, "Pas de service web à cette adresse : " + chemin);
			string[] segments = chemin.Substring(_Chemin.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

			if (segments.Length == 0)
			{
				if (methode != "GET" && methode != "HEAD")
					throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
				return _ListeDesDroits();
			}

			Ressource ressource;
			if (!_Ressources.TryGetValue(segments[0], out ressource) || !ressource.Listee)
			{
				string liste = string.Join(", ", _Ressources.Values.Where(r => r.Listee).Select(r => r.Nom).OrderBy(n => n, StringComparer.Ordinal));
				throw new ErreurPrestaShop(404, 22, string.Format("Resource of type \"{0}\" does not exists. Did you mean: \"{1}\"? The full list is: \"{2}\"", segments[0], _PlusProche(segments[0]), liste));
			}

			bool permis;
			switch (methode)
			{
				case "GET": permis = ressource.Get; break;
				case "HEAD": permis = ressource.Head; break;
				case "PUT": permis = ressource.Put; break;
				case "POST": permis = ressource.Post; break;
				case "DELETE": permis = ressource.Delete; break;
				default: throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
			}
			if (!permis)
				throw new ErreurPrestaShop(405, 26, string.Format("Method {0} is not allowed for the resource {1} with this authentication key", methode, ressource.Nom));

			if (ressource.Nom == "images")
				return _RepondreImages(methode, segments, parametres, corps, typeCorps);

			if (segments.Length > 2)
				throw new ErreurPrestaShop(400, 87, "Adresse non reconnue : " + chemin);

			long id = 0;
			if (segments.Length == 2)
				id = _LireId(segments[1]);

			switch (methode)
			{
				case "GET":
				case "HEAD":
					if (segments.Length == 1)
						return _Lister(ressource, parametres);
					return _Lire(ressource, id);
				case "POST":
					if (segments.Length == 2)
						throw new ErreurPrestaShop(405, 25, "POST se fait sur la liste : /api/" + ressource.Nom);
					return _Creer(ressource, corps, typeCorps);
				case "PUT":
					return _Modifier(ressource, segments.Length == 2 ? id : 0, corps, typeCorps);
				default:
					return _Supprimer(ressource, segments.Length == 2 ? id : 0, parametres);
			}
		}

		private static long _LireId(string texte)
		{
			long id;
			if (!long.TryParse(texte, NumberStyles.None, CultureInfo.InvariantCulture, out id) || id <= 0)
				throw new ErreurPrestaShop(400, 87, "id is invalid: " + texte);
			return id;
		}

		private string _PlusProche(string nom)
		{
			string meilleur = "";
			int distance = int.MaxValue;
			foreach (Ressource ressource in _Ressources.Values.Where(r => r.Listee))
			{
				int d = _Levenshtein(nom.ToLowerInvariant(), ressource.Nom);
				if (d < distance)
				{
					distance = d;
					meilleur = ressource.Nom;
				}
			}
			return meilleur;
		}

		private static int _Levenshtein(string a, string b)
		{
			int[] precedente = Enumerable.Range(0, b.Length + 1).ToArray();
			for (int i = 1; i <= a.Length; i++)
			{
				int[] courante = new int[b.Length + 1];
				courante[0] = i;
				for (int j = 1; j <= b.Length; j++)
					courante[j] = Math.Min(Math.Min(courante[j - 1] + 1, precedente[j] + 1), precedente[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
				precedente = courante;
			}
			return precedente[b.Length];
		}

		// Appelé sous _Verrou.
		private Reponse _ListeDesDroits()
		{
			XElement api = new XElement("api", new XAttribute("shopName", _NomBoutique));
			foreach (Ressource ressource in _Ressources.Values.Where(r => r.Listee).OrderBy(r => r.Nom, StringComparer.Ordinal))
			{
				string adresse = Url + ressource.Nom;
				api.Add(new XElement(ressource.Nom,
					new XAttribute(_Xlink + "href", adresse),
					new XAttribute("get", _Booleen(ressource.Get)),
					new XAttribute("put", _Booleen(ressource.Put)),
					new XAttribute("post", _Booleen(ressource.Post)),
					new XAttribute("delete", _Booleen(ressource.Delete)),
					new XAttribute("head", _Booleen(ressource.Head)),
					new XElement("schema", new XAttribute(_Xlink + "href", adresse + "?schema=blank"), new XAttribute("type", "blank")),
					new XElement("schema", new XAttribute(_Xlink + "href", adresse + "?schema=synopsis"), new XAttribute("type", "synopsis"))));
			}
			Reponse reponse = _ReponseXml(200, api);
			reponse.Resume = string.Format("({0} ressource(s))", api.Elements().Count());
			return reponse;
		}

		private static string _Booleen(bool valeur)
		{
			return valeur ? "true" : "false";
		}

		#endregion

		#region Lecture : GET

		// Appelé sous _Verrou.
		private Reponse _Lire(Ressource ressource, long id)
		{
			Element element;
			if (!ressource.Elements.TryGetValue(id, out element))
				throw new ErreurPrestaShop(404, 87, "Id(s) not exists: " + id);
			Reponse reponse = _ReponseXml(200, _ElementComplet(ressource, element));
			reponse.Resume = string.Format("({0} {1})", ressource.Singulier, id);
			return reponse;
		}

		// Appelé sous _Verrou.
		private Reponse _Lister(Ressource ressource, List<KeyValuePair<string, string>> parametres)
		{
			string schema = _Parametre(parametres, "schema");
			if (schema != null)
				return _Schema(ressource, schema);

			bool avecDates = _Parametre(parametres, "date") == "1";

			// display : absent (liste de liens), « full », ou « [c1,c2] »
			string display = _Parametre(parametres, "display");
			bool complet = false;
			List<string> champsAffiches = null;
			if (display != null)
			{
				Match crochets = Regex.Match(display, @"^\[(.*)\]$");
				if (display == "full")
					complet = true;
				else if (crochets.Success)
				{
					champsAffiches = new List<string>();
					foreach (string nom in crochets.Groups[1].Value.Split(','))
					{
						string propre = nom.Trim();
						if (propre != "" && !champsAffiches.Contains(propre))
							champsAffiches.Add(propre);
					}
					if (champsAffiches.Count == 0)
						throw new ErreurPrestaShop(400, 35, "The \"display\" value has to be \"full\" or like \"[field_1,field_2]\"");
				}
				else
					throw new ErreurPrestaShop(400, 35, "The \"display\" value has to be \"full\" or like \"[field_1,field_2]\"");
			}

			// filter[champ]=…
			List<Func<Element, bool>> predicats = new List<Func<Element, bool>>();
			foreach (KeyValuePair<string, string> parametre in parametres)
			{
				Match filtre = Regex.Match(parametre.Key, @"^filter\[(.+)\]$");
				if (!filtre.Success)
					continue;
				string champ = filtre.Groups[1].Value;
				// PrestaShop refuses a filter on a field the resource does not define. Here any
				// field name is accepted, and an element that lacks the field compares as "". Only
				// date_add and date_upd without date=1 raise error 32.
				_VerifierDate(champ, avecDates, "filter");
				predicats.Add(_Predicat(champ, parametre.Value));
			}

			List<Element> elements = ressource.Elements.Values.Where(e => predicats.All(p => p(e))).ToList();

			// sort=[c_ASC,c2_DESC] ; sans tri, par id croissant
			string tri = _Parametre(parametres, "sort");
			if (tri != null)
			{
				List<KeyValuePair<string, bool>> clefs = _LireTri(tri, avecDates);
				elements.Sort(delegate(Element a, Element b)
				{
					foreach (KeyValuePair<string, bool> clef in clefs)
					{
						int ordre = _Comparer(_Texte(a, clef.Key), _Texte(b, clef.Key));
						if (ordre != 0)
							return clef.Value ? ordre : -ordre;
					}
					return a.Id.CompareTo(b.Id);
				});
			}

			// limit=n ou limit=début,n
			string limite = _Parametre(parametres, "limit");
			if (limite != null)
			{
				Match nombres = Regex.Match(limite, @"^\s*\[?\s*([0-9]+)\s*(?:,\s*([0-9]+)\s*)?\]?\s*$");
				if (!nombres.Success)
					throw new ErreurPrestaShop(400, 33, "The 'limit' value has to be formed as this example: '5,25' or '10'");
				int debut = 0, nombre;
				if (nombres.Groups[2].Success)
				{
					debut = int.Parse(nombres.Groups[1].Value, CultureInfo.InvariantCulture);
					nombre = int.Parse(nombres.Groups[2].Value, CultureInfo.InvariantCulture);
				}
				else
					nombre = int.Parse(nombres.Groups[1].Value, CultureInfo.InvariantCulture);
				elements = elements.Skip(debut).Take(nombre).ToList();
			}

			XElement liste = new XElement(ressource.Nom);
			foreach (Element element in elements)
			{
				if (complet)
					liste.Add(_ElementComplet(ressource, element));
				else if (champsAffiches != null)
				{
					XElement partiel = new XElement(ressource.Singulier);
					// PrestaShop answers display=[…] naming an unknown field with an error. Here
					// such a field comes out as an empty CDATA element.
					foreach (string nom in champsAffiches)
					{
						if (nom == "associations")
						{
							XElement associations = _Associations(ressource, element);
							if (associations != null)
								partiel.Add(associations);
						}
						else
							partiel.Add(_ChampSortie(element, nom));
					}
					liste.Add(partiel);
				}
				else
					liste.Add(new XElement(ressource.Singulier, new XAttribute("id", element.Id), new XAttribute(_Xlink + "href", Url + ressource.Nom + "/" + element.Id)));
			}
			Reponse reponse = _ReponseXml(200, liste);
			reponse.Resume = string.Format("({0} {1} sur {2})", elements.Count, ressource.Nom, ressource.Elements.Count);
			return reponse;
		}

		/// <summary>
		/// PrestaShop ne filtre ni ne trie sur date_add / date_upd sans date=1 : ces champs ne sont alors pas dans les filtres disponibles.
		/// </summary>
		private static void _VerifierDate(string champ, bool avecDates, string quoi)
		{
			if ((champ == "date_add" || champ == "date_upd") && !avecDates)
				throw new ErreurPrestaShop(400, 32, string.Format("This {0} does not exist: \"{1}\" ({1} n'est disponible qu'avec date=1)", quoi == "filter" ? "filter" : "sort field", champ));
		}

		private static List<KeyValuePair<string, bool>> _LireTri(string tri, bool avecDates)
		{
			string texte = tri.Trim();
			if (texte.StartsWith("[") && texte.EndsWith("]"))
				texte = texte.Substring(1, texte.Length - 2);
			List<KeyValuePair<string, bool>> clefs = new List<KeyValuePair<string, bool>>();
			foreach (string partie in texte.Split(','))
			{
				Match clef = Regex.Match(partie.Trim(), @"^(.+)_(ASC|DESC)$", RegexOptions.IgnoreCase);
				if (!clef.Success)
					throw new ErreurPrestaShop(400, 37, "The 'sort' value has to be formed as this example: 'field_ASC' or '[field_1_DESC,field_2_ASC,field_3_ASC,...]' ('field' has to be an available field)");
				// PrestaShop also refuses a sort key that is not a field of the resource. Here any
				// name passes, and a missing field sorts as "".
				_VerifierDate(clef.Groups[1].Value, avecDates, "sort");
				clefs.Add(new KeyValuePair<string, bool>(clef.Groups[1].Value, string.Equals(clef.Groups[2].Value, "ASC", StringComparison.OrdinalIgnoreCase)));
			}
			return clefs;
		}

		/// <summary>
		/// Un filtre PrestaShop (WebserviceRequest::getSQLRetrieveFilter) : « [v] » égal, « [a|b] » l'un des, « [de,à] »
		/// entre (bornes comprises, valeurs faites de chiffres, « . », « : », « - » et espaces : nombres ou dates), « >[v] »,
		/// « <[v] », « ![v] », « %[v] », « [v]% », « %[v]% » (LIKE, « % » et « _ » jokers) ; sans crochets : égal.
		/// Un champ absent d'un élément vaut « » ; un champ traduit correspond si l'une de ses langues correspond.
		/// </summary>
		private static Func<Element, bool> _Predicat(string champ, string brut)
		{
			Match forme = Regex.Match(brut, @"^(.*)\[(.*)\](.*)$", RegexOptions.Singleline);
			if (!forme.Success)
				return e => _Valeurs(e, champ).Any(v => _Egal(v, brut));

			string avant = forme.Groups[1].Value;
			string dedans = forme.Groups[2].Value;
			string apres = forme.Groups[3].Value;
			if (avant == "%" || apres == "%")
			{
				Regex semblable = _Like(avant + dedans + apres);
				return e => _Valeurs(e, champ).Any(v => semblable.IsMatch(v));
			}
			if (avant == "" && apres == "")
			{
				if (dedans.IndexOf('|') > 0)
				{
					string[] valeurs = dedans.Split('|');
					return e => _Valeurs(e, champ).Any(v => valeurs.Any(w => _Egal(v, w)));
				}
				Match intervalle = Regex.Match(dedans, @"^([\d\.:\-\s]+),([\d\.:\-\s]+)$");
				if (intervalle.Success)
				{
					string de = intervalle.Groups[1].Value.Trim();
					string a = intervalle.Groups[2].Value.Trim();
					return e => _Valeurs(e, champ).Any(v => v != "" && _Comparer(v, de) >= 0 && _Comparer(v, a) <= 0);
				}
				return e => _Valeurs(e, champ).Any(v => _Egal(v, dedans));
			}
			if (apres == "")
			{
				switch (avant)
				{
					case ">":
						return e => _Valeurs(e, champ).Any(v => v != "" && _Comparer(v, dedans) > 0);
					case "<":
						return e => _Valeurs(e, champ).Any(v => v != "" && _Comparer(v, dedans) < 0);
					case "!":
						return e => _Valeurs(e, champ).All(v => !_Egal(v, dedans));
				}
			}
			throw new ErreurPrestaShop(400, 34, string.Format("The filter \"{0}\" is malformed: {1}", champ, brut));
		}

		private static Regex _Like(string motif)
		{
			StringBuilder expression = new StringBuilder("^");
			foreach (char c in motif)
			{
				if (c == '%')
					expression.Append(".*");
				else if (c == '_')
					expression.Append('.');
				else
					expression.Append(Regex.Escape(c.ToString()));
			}
			expression.Append('$');
			return new Regex(expression.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		private static readonly string[] _FormatsDate = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

		private static bool _EstDate(string texte, out DateTime date)
		{
			return DateTime.TryParseExact(texte.Trim(), _FormatsDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
		}

		private static bool _EstNombre(string texte, out decimal nombre)
		{
			return decimal.TryParse(texte.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out nombre);
		}

		/// <summary>
		/// Ordre de deux valeurs comme MySQL le ferait sur la colonne : dates si les deux en sont, nombres si les deux en
		/// sont, sinon texte sans casse.
		/// </summary>
		private static int _Comparer(string a, string b)
		{
			DateTime da, db;
			if (_EstDate(a, out da) && _EstDate(b, out db))
				return da.CompareTo(db);
			decimal na, nb;
			if (_EstNombre(a, out na) && _EstNombre(b, out nb))
				return na.CompareTo(nb);
			return string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Égalité : même texte sans casse, ou même date, ou même nombre (« 1.000000 » = « 1 ») quand aucun des deux textes
		/// n'a de zéro de tête (les codes EAN « 0123 » et « 123 » restent différents).
		/// </summary>
		private static bool _Egal(string a, string b)
		{
			if (string.Equals(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase))
				return true;
			DateTime da, db;
			if (_EstDate(a, out da) && _EstDate(b, out db))
				return da == db;
			decimal na, nb;
			if (!_ZeroDeTete(a) && !_ZeroDeTete(b) && _EstNombre(a, out na) && _EstNombre(b, out nb))
				return na == nb;
			return false;
		}

		private static bool _ZeroDeTete(string texte)
		{
			string propre = texte.Trim().TrimStart('-');
			return propre.Length > 1 && propre[0] == '0' && char.IsDigit(propre[1]);
		}

		// Appelé sous _Verrou.
		private Reponse _Schema(Ressource ressource, string schema)
		{
			if (schema != "blank" && schema != "synopsis")
				throw new ErreurPrestaShop(400, 40, "Please select a schema of type 'synopsis' to get the whole schema informations (which fields are required, which kind of content...) or 'blank' to get an empty schema to fill before using POST request");
			// Les champs connus : ceux qu'ont les éléments gardés, dans l'ordre de première rencontre.
			List<string> noms = new List<string>();
			// PrestaShop builds both schemas from the resource's full field definition, and
			// synopsis adds attributes such as required and format. Here both list only the fields
			// already seen in stored elements, with no attributes. A resource with no elements
			// gives just id and its associations.
			foreach (Element element in ressource.Elements.Values)
				foreach (XElement champ in element.Champs)
					if (!noms.Contains(champ.Name.LocalName))
						noms.Add(champ.Name.LocalName);
			XElement vide = new XElement(ressource.Singulier, new XElement("id"));
			foreach (string nom in noms)
				vide.Add(new XElement(nom));
			string[][] attendues;
			if (_AssociationsAttendues.TryGetValue(ressource.Nom, out attendues))
			{
				XElement associations = new XElement("associations");
				foreach (string[] association in attendues)
					associations.Add(new XElement(association[0], new XAttribute("nodeType", association[1]), new XAttribute("api", association[0])));
				vide.Add(associations);
			}
			Reponse reponse = _ReponseXml(200, vide);
			reponse.Resume = "(schéma " + schema + ")";
			return reponse;
		}

		#endregion

		#region Écriture : POST, PUT, DELETE

		// Appelé sous _Verrou.
		private Reponse _Creer(Ressource ressource, byte[] corps, string typeCorps)
		{
			List<XElement> recus = _LireCorpsXml(ressource, corps, typeCorps);
			List<XElement> crees = new List<XElement>();
			List<string> ids = new List<string>();
			foreach (XElement recu in recus)
			{
				XElement idRecu = recu.Element("id");
				if (idRecu != null && idRecu.Value.Trim() != "")
					throw new ErreurPrestaShop(400, 91, "id is forbidden when adding a new resource");
				_VerifierEcriture(ressource, recu);
			}
			foreach (XElement recu in recus)
			{
				Element element = new Element();
				element.Id = ressource.ProchainId++;
				_Appliquer(element, recu);
				_Defauts(ressource, element);
				string maintenant = _Maintenant();
				if (_AvecDateMaj.Contains(ressource.Nom) || _AvecDateAjoutSeule.Contains(ressource.Nom))
					element.DefinirTexte("date_add", maintenant);
				if (_AvecDateMaj.Contains(ressource.Nom))
					element.DefinirTexte("date_upd", maintenant);
				ressource.Elements[element.Id] = element;
				_EffetsCreation(ressource, element);
				crees.Add(_ElementComplet(ressource, element));
				ids.Add(element.Id.ToString(CultureInfo.InvariantCulture));
			}
			Reponse reponse = _ReponseXml(201, crees.ToArray());
			reponse.Resume = string.Format("({0} {1} créé(s))", ressource.Singulier, string.Join(",", ids));
			return reponse;
		}

		/// <summary>
		/// Ce que PrestaShop (≥ 1.5) fait de lui-même à la création : une ligne stock_available (quantité 0, boutique 1)
		/// pour un produit et pour une déclinaison.
		/// </summary>
		private void _EffetsCreation(Ressource ressource, Element element)
		{
			if (_VersionNum < new Version(1, 5))
				return;
			string idProduit, idDeclinaison;
			if (ressource.Nom == "products")
			{
				idProduit = element.Id.ToString(CultureInfo.InvariantCulture);
				idDeclinaison = "0";
			}
			else if (ressource.Nom == "combinations")
			{
				idProduit = _Texte(element, "id_product");
				idDeclinaison = element.Id.ToString(CultureInfo.InvariantCulture);
			}
			else
				return;
			Ressource stocks = _Ressource("stock_availables", true);
			Element stock = new Element();
			stock.Id = stocks.ProchainId++;
			stock.DefinirTexte("id_product", idProduit);
			stock.DefinirTexte("id_product_attribute", idDeclinaison);
			stock.DefinirTexte("id_shop", "1");
			stock.DefinirTexte("id_shop_group", "0");
			stock.DefinirTexte("quantity", "0");
			stock.DefinirTexte("depends_on_stock", "0");
			stock.DefinirTexte("out_of_stock", "2");
			stocks.Elements[stock.Id] = stock;
		}

		// Appelé sous _Verrou.
		private Reponse _Modifier(Ressource ressource, long idAdresse, byte[] corps, string typeCorps)
		{
			List<XElement> recus = _LireCorpsXml(ressource, corps, typeCorps);
			List<KeyValuePair<Element, XElement>> travaux = new List<KeyValuePair<Element, XElement>>();
			foreach (XElement recu in recus)
			{
				XElement idRecu = recu.Element("id");
				if (idRecu == null || idRecu.Value.Trim() == "")
					throw new ErreurPrestaShop(400, 90, "id is required when modifying a resource");
				long id = _LireId(idRecu.Value.Trim());
				if (idAdresse != 0 && id != idAdresse)
					throw new ErreurPrestaShop(400, 89, string.Format("id is invalid: {0} dans le corps, {1} dans l'adresse", id, idAdresse));
				Element element;
				if (!ressource.Elements.TryGetValue(id, out element))
					throw new ErreurPrestaShop(404, 87, "Id(s) not exists: " + id);
				_VerifierEcriture(ressource, recu);
				travaux.Add(new KeyValuePair<Element, XElement>(element, recu));
			}

			List<XElement> modifies = new List<XElement>();
			foreach (KeyValuePair<Element, XElement> travail in travaux)
			{
				Element element = travail.Key;
				string etatAvant = _Texte(element, "current_state");
				_Vider(ressource, element, travail.Value);
				_Appliquer(element, travail.Value);
				if (_AvecDateMaj.Contains(ressource.Nom))
					element.DefinirTexte("date_upd", _Maintenant());
				// Order::setWsCurrentState : changer l'état d'une commande ajoute une ligne d'historique.
				string etatApres = _Texte(element, "current_state");
				if (ressource.Nom == "orders" && etatApres != "" && etatApres != etatAvant)
				{
					Ressource historiques = _Ressource("order_histories", true);
					Element historique = new Element();
					historique.Id = historiques.ProchainId++;
					historique.DefinirTexte("id_employee", "0");
					historique.DefinirTexte("id_order_state", etatApres);
					historique.DefinirTexte("id_order", element.Id.ToString(CultureInfo.InvariantCulture));
					historique.DefinirTexte("date_add", _Maintenant());
					historiques.Elements[historique.Id] = historique;
				}
				modifies.Add(_ElementComplet(ressource, element));
			}
			Reponse reponse = _ReponseXml(200, modifies.ToArray());
			reponse.Resume = string.Format("({0} {1} modifié(s))", ressource.Singulier, string.Join(",", travaux.Select(t => t.Key.Id)));
			return reponse;
		}

		// Appelé sous _Verrou.
		private Reponse _Supprimer(Ressource ressource, long idAdresse, List<KeyValuePair<string, string>> parametres)
		{
			List<long> ids = new List<long>();
			if (idAdresse != 0)
				ids.Add(idAdresse);
			else
			{
				// DELETE /api/{res}?id=[1,2] (ou [1|2])
				string liste = _Parametre(parametres, "id");
				Match forme = liste == null ? Match.Empty : Regex.Match(liste, @"^\[?([0-9,|\s]+)\]?$");
				if (!forme.Success)
					throw new ErreurPrestaShop(400, 90, "id is required when deleting a resource: /api/" + ressource.Nom + "/{id} ou ?id=[1,2]");
				foreach (string partie in forme.Groups[1].Value.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
					ids.Add(_LireId(partie.Trim()));
			}
			List<long> absents = ids.Where(i => !ressource.Elements.ContainsKey(i)).ToList();
			if (absents.Count > 0)
				throw new ErreurPrestaShop(404, 87, "Id(s) not exists: " + string.Join(", ", absents));
			foreach (long id in ids)
				_SupprimerEnCascade(ressource, id);
			Reponse reponse = new Reponse();
			reponse.Resume = string.Format("({0} {1} supprimé(s))", ressource.Singulier, string.Join(",", ids));
			return reponse;
		}

		/// <summary>
		/// Supprime comme PrestaShop : un produit emporte ses déclinaisons, stocks, fournisseurs, prix spécifiques et images ;
		/// une déclinaison emporte ses stocks et fournisseurs, et si elle était la déclinaison par défaut, la plus petite
		/// restante du produit le devient (Product::updateDefaultAttribute).
		/// </summary>
		private void _SupprimerEnCascade(Ressource ressource, long id)
		{
			Element element = ressource.Elements[id];
			ressource.Elements.Remove(id);
			string texteId = id.ToString(CultureInfo.InvariantCulture);
			if (ressource.Nom == "products")
			{
				_SupprimerOu("combinations", e => _Texte(e, "id_product") == texteId);
				_SupprimerOu("stock_availables", e => _Texte(e, "id_product") == texteId);
				_SupprimerOu("product_suppliers", e => _Texte(e, "id_product") == texteId);
				_SupprimerOu("specific_prices", e => _Texte(e, "id_product") == texteId);
				_Images.Remove(id);
			}
			else if (ressource.Nom == "combinations")
			{
				string idProduit = _Texte(element, "id_product");
				_SupprimerOu("stock_availables", e => _Texte(e, "id_product_attribute") == texteId);
				_SupprimerOu("product_suppliers", e => _Texte(e, "id_product_attribute") == texteId);
				Ressource produits;
				Element produit;
				long numeroProduit;
				if (_Ressources.TryGetValue("products", out produits) && long.TryParse(idProduit, out numeroProduit)
					&& produits.Elements.TryGetValue(numeroProduit, out produit) && _Texte(produit, "id_default_combination") == texteId)
				{
					Element suivante = ressource.Elements.Values.FirstOrDefault(e => _Texte(e, "id_product") == idProduit);
					produit.DefinirTexte("id_default_combination", suivante == null ? "0" : suivante.Id.ToString(CultureInfo.InvariantCulture));
					if (suivante != null)
						suivante.DefinirTexte("default_on", "1");
				}
			}
		}

		private void _SupprimerOu(string nom, Func<Element, bool> condition)
		{
			Ressource ressource;
			if (!_Ressources.TryGetValue(nom, out ressource))
				return;
			foreach (long id in ressource.Elements.Values.Where(condition).Select(e => e.Id).ToList())
				ressource.Elements.Remove(id);
		}

		/// <summary>
		/// Lit le corps d'un POST / PUT : « &lt;prestashop&gt;&lt;{singulier}&gt;…&lt;/{singulier}&gt;…&lt;/prestashop&gt; »,
		/// brut ou dans le champ « xml » d'un formulaire (forme acceptée par PrestaShop). Rend les éléments reçus.
		/// </summary>
		private static List<XElement> _LireCorpsXml(Ressource ressource, byte[] corps, string typeCorps)
		{
			string texte = _Utf8.GetString(corps);
			if (texte.Length > 0 && texte[0] == '\uFEFF')
				texte = texte.Substring(1);
			bool formulaire = typeCorps != null && typeCorps.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
			if (formulaire || texte.StartsWith("xml=", StringComparison.Ordinal))
			{
				string xml = _Parametre(_DecoderRequete(texte), "xml");
				if (xml != null)
					texte = xml;
			}
			if (texte.Trim() == "")
				throw new ErreurPrestaShop(400, 66, "Bad XML : corps vide");
			XDocument document;
			try
			{
				XmlReaderSettings reglages = new XmlReaderSettings();
				reglages.DtdProcessing = DtdProcessing.Prohibit;
				using (XmlReader lecteur = XmlReader.Create(new StringReader(texte), reglages))
					document = XDocument.Load(lecteur);
			}
			catch (XmlException e)
			{
				throw new ErreurPrestaShop(400, 127, "XML error : " + e.Message);
			}
			if (document.Root == null || document.Root.Name.LocalName != "prestashop")
				throw new ErreurPrestaShop(400, 66, "Bad XML : racine <prestashop> attendue");
			List<XElement> recus = document.Root.Elements().ToList();
			if (recus.Count == 0)
				throw new ErreurPrestaShop(400, 66, "Bad XML : aucun <" + ressource.Singulier + "> dans <prestashop>");
			foreach (XElement recu in recus)
				if (recu.Name.LocalName != ressource.Singulier)
					throw new ErreurPrestaShop(400, 66, string.Format("Bad XML : <{0}> attendu pour {1}, <{2}> reçu", ressource.Singulier, ressource.Nom, recu.Name.LocalName));
			return recus;
		}

		/// <summary>
		/// Refuse, comme PrestaShop (erreur 93), un champ en lecture seule dans le corps d'un POST ou d'un PUT.
		/// </summary>
		private void _VerifierEcriture(Ressource ressource, XElement recu)
		{
			string[] lectureSeule;
			if (!_LectureSeule.TryGetValue(ressource.Nom, out lectureSeule))
				return;
			foreach (XElement champ in recu.Elements())
			{
				string nom = champ.Name.LocalName;
				if (nom == "quantity" && ressource.Nom == "products" && _VersionNum < new Version(1, 5))
					continue;
				if (lectureSeule.Contains(nom))
					throw new ErreurPrestaShop(400, 93, string.Format("parameter \"{0}\" not writable. Please remove this attribute of this XML", nom));
			}
		}

		/// <summary>
		/// PUT de PrestaShop (WebserviceRequest::saveEntityFromXml) : un champ absent du corps est remis à vide (null, soit 0
		/// pour un nombre et « » pour un texte ; toutes ses langues pour un champ traduit), sauf date_add et les champs en
		/// lecture seule. Les associations absentes restent.
		/// </summary>
		private static void _Vider(Ressource ressource, Element element, XElement recu)
		{
			HashSet<string> presents = new HashSet<string>(recu.Elements().Select(c => c.Name.LocalName));
			string[] lectureSeule;
			_LectureSeule.TryGetValue(ressource.Nom, out lectureSeule);
			foreach (XElement champ in element.Champs.ToList())
			{
				string nom = champ.Name.LocalName;
				if (presents.Contains(nom) || nom == "date_add" || (lectureSeule != null && lectureSeule.Contains(nom)))
					continue;
				List<XElement> langues = champ.Elements().Where(l => l.Name.LocalName == "language").ToList();
				if (langues.Count > 0)
				{
					XElement vide = new XElement(nom);
					foreach (XElement langue in langues)
						vide.Add(new XElement("language", new XAttribute("id", (string)langue.Attribute("id") ?? ""), new XCData("")));
					element.Definir(vide);
				}
				else
					element.DefinirTexte(nom, _EstColonneNumerique(champ.Value) ? "0" : "");
			}
		}

		/// <summary>
		/// Devine si une valeur vient d'une colonne numérique (remise à 0) ou texte (remise à « ») : un nombre sans zéro de
		/// tête d'au plus 10 chiffres avant la virgule ; « 0123… » ou les 13 chiffres d'un EAN sont du texte.
		/// </summary>
		private static bool _EstColonneNumerique(string valeur)
		{
			decimal nombre;
			if (valeur == "" || _ZeroDeTete(valeur) || !_EstNombre(valeur, out nombre))
				return false;
			string entiers = valeur.Trim().TrimStart('-').Split('.')[0];
			return entiers.Length <= 10;
		}

		/// <summary>
		/// Reporte les champs reçus sur l'élément, tels quels (texte, CDATA, &lt;language&gt;…). Pour un champ traduit déjà
		/// gardé, chaque langue reçue remplace la sienne et les autres langues restent (comme PrestaShop).
		/// Chaque association reçue remplace celle de même nom.
		/// </summary>
		private static void _Appliquer(Element element, XElement recu)
		{
			foreach (XElement champ in recu.Elements())
			{
				string nom = champ.Name.LocalName;
				if (nom == "id")
					continue;
				if (nom == "associations")
				{
					if (element.Associations == null)
						element.Associations = new XElement("associations");
					foreach (XElement association in champ.Elements())
					{
						XElement copieAssociation = _Copier(association);
						XElement existante = element.Associations.Elements().FirstOrDefault(a => a.Name.LocalName == copieAssociation.Name.LocalName);
						if (existante != null)
							existante.ReplaceWith(copieAssociation);
						else
							element.Associations.Add(copieAssociation);
					}
					continue;
				}
				XElement copie = _Copier(champ);
				XElement ancien = element.Champ(nom);
				List<XElement> languesRecues = copie.Elements().Where(l => l.Name.LocalName == "language").ToList();
				if (ancien != null && languesRecues.Count > 0 && ancien.Elements().Any(l => l.Name.LocalName == "language"))
				{
					XElement fusion = new XElement(ancien);
					foreach (XElement langue in languesRecues)
					{
						string idLangue = (string)langue.Attribute("id");
						XElement existante = fusion.Elements().FirstOrDefault(l => l.Name.LocalName == "language" && (string)l.Attribute("id") == idLangue);
						if (existante != null)
							existante.ReplaceWith(langue);
						else
							fusion.Add(langue);
					}
					copie = fusion;
				}
				element.Definir(copie);
			}
		}

		/// <summary>
		/// Copie d'un élément reçu sous son nom local, sans déclaration d'espace de noms ni lien xlink:href.
		/// </summary>
		private static XElement _Copier(XElement source)
		{
			XElement copie = new XElement(source.Name.LocalName);
			foreach (XAttribute attribut in source.Attributes())
				if (!attribut.IsNamespaceDeclaration && attribut.Name.Namespace == XNamespace.None)
					copie.Add(new XAttribute(attribut.Name.LocalName, attribut.Value));
			foreach (XNode noeud in source.Nodes())
			{
				XElement enfant = noeud as XElement;
				if (enfant != null)
					copie.Add(_Copier(enfant));
				else if (noeud is XCData)
					copie.Add(new XCData(((XCData)noeud).Value));
				else if (noeud is XText)
					copie.Add(new XText(((XText)noeud).Value));
			}
			return copie;
		}

		private void _Defauts(Ressource ressource, Element element)
		{
			string[][] defauts;
			if (!_ValeursParDefaut.TryGetValue(ressource.Nom, out defauts))
				return;
			foreach (string[] defaut in defauts)
				if (element.Champ(defaut[0]) == null)
					element.DefinirTexte(defaut[0], defaut[1]);
		}

		private static string _Maintenant()
		{
			// PrestaShop date ses objets à l'heure locale du serveur (date('Y-m-d H:i:s')).
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		#endregion

		#region Images des produits : images/products/{id}[/{image}]

		// Appelé sous _Verrou.
		private Reponse _RepondreImages(string methode, string[] segments, List<KeyValuePair<string, string>> parametres, byte[] corps, string typeCorps)
		{
			if (segments.Length == 1)
			{
				if (methode != "GET" && methode != "HEAD")
					throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
				XElement types = new XElement("images",
					new XElement("image_types", new XAttribute(_Xlink + "href", Url + "images/image_types")),
					new XElement("products", new XAttribute(_Xlink + "href", Url + "images/products")));
				return _ReponseXml(200, types);
			}
			// PrestaShop's image API also covers categories, manufacturers, suppliers, stores and
			// general images. Here only images/products is served, and any other type gets a 400
			// error.
			if (segments[1] != "products")
				throw new ErreurPrestaShop(400, 63, "Le remplaçant ne gère que les images de produits (images/products), pas images/" + segments[1]);

			if (segments.Length == 2)
			{
				if (methode != "GET" && methode != "HEAD")
					throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
				XElement liste = new XElement("images");
				foreach (KeyValuePair<long, SortedDictionary<long, Image>> produit in _Images.Where(p => p.Value.Count > 0))
					liste.Add(new XElement("image", new XAttribute("id", produit.Key), new XAttribute(_Xlink + "href", Url + "images/products/" + produit.Key)));
				return _ReponseXml(200, liste);
			}

			long idProduit = _LireId(segments[2]);
			Ressource produits = _Ressource("products", true);
			if (!produits.Elements.ContainsKey(idProduit))
				throw new ErreurPrestaShop(404, 67, "Product #" + idProduit + " does not exist");
			SortedDictionary<long, Image> images;
			if (!_Images.TryGetValue(idProduit, out images))
			{
				images = new SortedDictionary<long, Image>();
				_Images.Add(idProduit, images);
			}

			if (segments.Length == 3)
			{
				switch (methode)
				{
					case "GET":
					case "HEAD":
					{
						XElement image = new XElement("image", new XAttribute("id", idProduit));
						foreach (long id in images.Keys)
							image.Add(new XElement("declination", new XAttribute("id", id), new XAttribute(_Xlink + "href", Url + "images/products/" + idProduit + "/" + id)));
						Reponse reponse = _ReponseXml(200, image);
						reponse.Resume = string.Format("({0} image(s))", images.Count);
						return reponse;
					}
					case "POST":
					{
						Image image = _LireImage(corps, typeCorps);
						image.Id = _ProchaineImage++;
						images.Add(image.Id, image);
						return _ReponseImage(idProduit, images, image, "déposée");
					}
					default:
						throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
				}
			}

			if (segments.Length > 4)
				throw new ErreurPrestaShop(400, 63, "Adresse d'image non reconnue");
			long idImage = _LireId(segments[3]);
			Image existante;
			if (!images.TryGetValue(idImage, out existante))
				throw new ErreurPrestaShop(404, 66, "This image id does not exist: " + idImage);
			switch (methode)
			{
				case "GET":
				case "HEAD":
				{
					Reponse reponse = new Reponse();
					reponse.Octets = existante.Octets;
					reponse.Type = existante.Type;
					reponse.Resume = string.Format("(image {0}, {1} octet(s))", idImage, existante.Octets.Length);
					return reponse;
				}
				case "PUT":
				{
					Image nouvelle = _LireImage(corps, typeCorps);
					existante.Octets = nouvelle.Octets;
					existante.Type = nouvelle.Type;
					return _ReponseImage(idProduit, images, existante, "remplacée");
				}
				case "DELETE":
				{
					images.Remove(idImage);
					Reponse reponse = new Reponse();
					reponse.Resume = string.Format("(image {0} supprimée)", idImage);
					return reponse;
				}
				default:
					throw new ErreurPrestaShop(405, 25, "Method " + methode + " is not valid");
			}
		}

		private Reponse _ReponseImage(long idProduit, SortedDictionary<long, Image> images, Image image, string action)
		{
			int position = images.Keys.ToList().IndexOf(image.Id) + 1;
			XElement description = new XElement("image",
				new XElement("id", new XCData(image.Id.ToString(CultureInfo.InvariantCulture))),
				new XElement("id_product", new XCData(idProduit.ToString(CultureInfo.InvariantCulture))),
				new XElement("position", new XCData(position.ToString(CultureInfo.InvariantCulture))),
				new XElement("cover", new XCData(position == 1 ? "1" : "")));
			Reponse reponse = _ReponseXml(200, description);
			reponse.Resume = string.Format("(image {0} du produit {1} {2}, {3} octet(s))", image.Id, idProduit, action, image.Octets.Length);
			return reponse;
		}

		/// <summary>
		/// Le fichier « image » d'un corps multipart/form-data (ce que PrestaShop attend), qui doit être un JPEG, PNG ou GIF.
		/// </summary>
		private static Image _LireImage(byte[] corps, string typeCorps)
		{
			Match limite = typeCorps == null ? Match.Empty : Regex.Match(typeCorps, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
			if (!limite.Success || !typeCorps.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				throw new ErreurPrestaShop(400, 64, "Please set an \"image\" parameter with image data for value (multipart/form-data attendu)");
			// Latin-1 : un caractère par octet, les parties se recoupent donc octet pour octet.
			string texte = _Latin1.GetString(corps);
			string separateur = "--" + limite.Groups[1].Value;
			byte[] octets = null;
			foreach (string partie in texte.Split(new[] { separateur }, StringSplitOptions.None))
			{
				int finEntetes = partie.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (finEntetes < 0)
					continue;
				string entetes = partie.Substring(0, finEntetes);
				if (!Regex.IsMatch(entetes, "Content-Disposition:[^\r\n]*\\bname=\"?image\"?", RegexOptions.IgnoreCase))
					continue;
				string contenu = partie.Substring(finEntetes + 4);
				if (contenu.EndsWith("\r\n", StringComparison.Ordinal))
					contenu = contenu.Substring(0, contenu.Length - 2);
				octets = _Latin1.GetBytes(contenu);
				break;
			}
			if (octets == null || octets.Length == 0)
				throw new ErreurPrestaShop(400, 64, "Please set an \"image\" parameter with image data for value");
			Image image = new Image();
			image.Octets = octets;
			if (octets.Length >= 3 && octets[0] == 0xFF && octets[1] == 0xD8 && octets[2] == 0xFF)
				image.Type = "image/jpeg";
			else if (octets.Length >= 8 && octets[0] == 0x89 && octets[1] == 0x50 && octets[2] == 0x4E && octets[3] == 0x47)
				image.Type = "image/png";
			else if (octets.Length >= 4 && octets[0] == 'G' && octets[1] == 'I' && octets[2] == 'F' && octets[3] == '8')
				image.Type = "image/gif";
			else
				throw new ErreurPrestaShop(400, 62, "This type of image format is not recognized, allowed formats are: gif, jpg, jpeg, png");
			return image;
		}

		#endregion

		#region Module polarislink : index.php?fc=module&module=polarislink&controller=…

		// Le module PolarisLink (pont sydaZo.PrestaShop.LinkApi.LinkApi, PolarisGestion/sydaZo/PrestaShop/LinkApi/LinkApi.cs) :
		//  - api_version (sans authentification) : {api_enabled, support_zip, version, max_upload} en JSON ;
		//  - les autres contrôleurs exigent HTTP Basic « linkapi » / clef d'API ; une erreur est {"error":N,"msg":"…"} ;
		//  - api_info : {resync, accept_photos, Taxes} ; &resync_ok=1 acquitte la demande de resynchronisation ;
		//  - api_pullchanges&since=D : <changes date="…"> avec les clients et commandes créés dans la boutique après D ;
		//  - api_photoInfo (PUT « id,id,… », gzip possible) : [{id_polaris, etag}] des photos connues ;
		//  - api_storePhoto&id=N&etag=E (PUT de l'image) ;
		//  - api_enqueueJob : PUT du document <import> entier (gzip quand support_zip), ou par morceaux
		//    (&partial=1&id=…&startAt=…, le premier sans id) terminés par GET &id=…&startAt=longueur ; le document est mis
		//    en file puis appliqué au magasin du module, comme le fait la file du module à la fin de l'envoi ;
		//  - api_run : applique les documents en file.

		private string _ModuleVersion = "3.12.0";
		private bool _ModuleZip = true;
		private int _ModuleMaxUpload = 4000000;
		private int _ModuleResync;
		private long _ProchainTravail = 1;
		private readonly Dictionary<string, MemoryStream> _TravauxPartiels = new Dictionary<string, MemoryStream>();
		private readonly List<byte[]> _TravauxEnFile = new List<byte[]>();
		private readonly List<string> _DocumentsAppliques = new List<string>();
		private readonly Dictionary<string, Dictionary<string, XElement>> _Magasin = new Dictionary<string, Dictionary<string, XElement>>();
		private readonly Dictionary<ulong, KeyValuePair<string, byte[]>> _Photos = new Dictionary<ulong, KeyValuePair<string, byte[]>>();
		private readonly List<KeyValuePair<string, XElement>> _Changements = new List<KeyValuePair<string, XElement>>();

		/// <summary>
		/// Ce que le module annonce par api_version : sa version, la compression gzip acceptée, la taille d'envoi maximale.
		/// </summary>
		public void SetModule(string version, bool supportZip, int maxUpload)
		{
			lock (_Verrou)
			{
				_ModuleVersion = version;
				_ModuleZip = supportZip;
				_ModuleMaxUpload = maxUpload;
			}
		}

		/// <summary>
		/// La boutique demande (1) ou non (0) une resynchronisation complète, annoncée par api_info.
		/// </summary>
		public int ModuleResync
		{
			get { lock (_Verrou) return _ModuleResync; }
			set { lock (_Verrou) _ModuleResync = value; }
		}

		/// <summary>
		/// Les éléments du magasin du module d'un nom (product, stock, warehouse, manufacturer, category, customer, voucher,
		/// productdiscountplan), le dernier reçu par clef, copiés.
		/// </summary>
		public List<XElement> ModuleElements(string nom)
		{
			lock (_Verrou)
			{
				Dictionary<string, XElement> elements;
				return _Magasin.TryGetValue(nom, out elements) ? elements.Values.Select(e => new XElement(e)).ToList() : new List<XElement>();
			}
		}

		/// <summary>
		/// Les documents &lt;import&gt; appliqués, dans l'ordre (XML décompressé).
		/// </summary>
		public IReadOnlyList<string> ModuleDocuments { get { lock (_Verrou) return _DocumentsAppliques.ToArray(); } }

		/// <summary>
		/// Les photos reçues par api_storePhoto : numéro Polaris → etag.
		/// </summary>
		public Dictionary<ulong, string> ModulePhotos
		{
			get { lock (_Verrou) return _Photos.ToDictionary(p => p.Key, p => p.Value.Key); }
		}

		/// <summary>
		/// Un client créé dans la boutique (élément &lt;customer&gt; du format d'api_pullchanges), rendu aux suivants
		/// api_pullchanges.
		/// </summary>
		public void CreateModuleCustomer(XElement customer)
		{
			_AjouterChangement("customer", customer);
		}

		/// <summary>
		/// Une commande passée dans la boutique (élément &lt;order id="N"&gt; du format d'api_pullchanges), rendue aux suivants
		/// api_pullchanges.
		/// </summary>
		public void CreateModuleOrder(XElement order)
		{
			_AjouterChangement("order", order);
		}

		private void _AjouterChangement(string nom, XElement element)
		{
			if (element == null || element.Name.LocalName != nom)
				throw new ArgumentException("un élément <" + nom + "> est attendu");
			lock (_Verrou)
			{
				// l'heure de création, unique et croissante, pour « since »
				string date = _HeureModule();
				while (_Changements.Count > 0 && string.CompareOrdinal(_Changements[_Changements.Count - 1].Key, date) >= 0)
				{
					Thread.Sleep(2);
					date = _HeureModule();
				}
				_Changements.Add(new KeyValuePair<string, XElement>(date, new XElement(element)));
			}
		}

		private static string _HeureModule()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		private void _TraiterModule(HttpListenerContext contexte, string methode, List<KeyValuePair<string, string>> parametres, byte[] corps, string journal)
		{
			string controleur = _Parametre(parametres, "controller") ?? "";
			Reponse reponse;
			if (controleur != "api_version" && !_AuthentifieModule(contexte.Request.Headers["Authorization"]))
			{
				reponse = _ReponseModule(401, "{\"error\":401,\"msg\":\"Authentification requise\"}");
				reponse.Defi = true;
			}
			else
			{
				lock (_Verrou)
				{
					_Requetes.Add(journal);
					try
					{
						reponse = _RepondreModule(controleur, methode, parametres, corps);
					}
					catch (Exception e)
					{
						reponse = _ReponseModule(400, _Json(new Dictionary<string, object> { { "error", 1 }, { "msg", e.Message } }));
					}
				}
			}

			string resume = reponse.Resume == "" ? "" : " " + reponse.Resume;
			if (resume.Length > 200)
				resume = resume.Substring(0, 200) + "…";
			Console.WriteLine("[PrestaShop] {0} -> {1}{2}", journal, reponse.Statut, resume);

			HttpListenerResponse sortie = contexte.Response;
			sortie.StatusCode = reponse.Statut;
			sortie.ContentType = reponse.Type;
			sortie.Headers.Add("Date", DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture));
			if (reponse.Defi)
				sortie.AddHeader("WWW-Authenticate", "Basic realm=\"PolarisLink\"");
			sortie.ContentLength64 = reponse.Octets.Length;
			if (reponse.Octets.Length > 0)
				sortie.OutputStream.Write(reponse.Octets, 0, reponse.Octets.Length);
			sortie.Close();
		}

		private bool _AuthentifieModule(string entete)
		{
			if (entete == null || !entete.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return false;
			try
			{
				return _Utf8.GetString(Convert.FromBase64String(entete.Substring(6).Trim())) == "linkapi:" + _CleApi;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private static Reponse _ReponseModule(int statut, string texte, string type = "application/json")
		{
			return new Reponse { Statut = statut, Octets = _Utf8.GetBytes(texte), Type = type + ";charset=utf-8", Resume = texte };
		}

		// Appelé sous _Verrou.
		private Reponse _RepondreModule(string controleur, string methode, List<KeyValuePair<string, string>> parametres, byte[] corps)
		{
			switch (controleur)
			{
				case "api_version":
					return _ReponseModule(200, _Json(new Dictionary<string, object> { { "api_enabled", true }, { "support_zip", _ModuleZip }, { "version", _ModuleVersion }, { "max_upload", _ModuleMaxUpload } }));

				case "api_info":
					if (_Parametre(parametres, "resync_ok") == "1")
						_ModuleResync = 0;
					return _ReponseModule(200, "{\"resync\":" + _ModuleResync + ",\"accept_photos\":1,\"Taxes\":[]}");

				case "api_pullchanges":
					{
						string depuis = _Parametre(parametres, "since") ?? "";
						string maintenant = _HeureModule();
						XElement changements = new XElement("changes", new XAttribute("date", maintenant));
						foreach (KeyValuePair<string, XElement> changement in _Changements)
							if (string.CompareOrdinal(changement.Key, depuis) > 0 && string.CompareOrdinal(changement.Key, maintenant) <= 0)
								changements.Add(new XElement(changement.Value));
						Reponse reponse = _ReponseModule(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + changements.ToString(), "text/xml");
						reponse.Resume = changements.Elements().Count() + " changement(s)";
						return reponse;
					}

				case "api_photoInfo":
					{
						if (methode != "PUT")
							throw new Exception("api_photoInfo attend un PUT");
						List<string> reponses = new List<string>();
						foreach (string texte in _Utf8.GetString(_Decompresser(corps)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
						{
							ulong id = ulong.Parse(texte.Trim(), CultureInfo.InvariantCulture);
							KeyValuePair<string, byte[]> photo;
							if (_Photos.TryGetValue(id, out photo))
								reponses.Add(_Json(new Dictionary<string, object> { { "id_polaris", id }, { "etag", photo.Key } }));
						}
						return _ReponseModule(200, "[" + string.Join(",", reponses) + "]");
					}

				case "api_storePhoto":
					{
						if (methode != "PUT" || corps.Length == 0)
							throw new Exception("api_storePhoto attend l'image en PUT");
						ulong id = ulong.Parse(_Parametre(parametres, "id") ?? "", CultureInfo.InvariantCulture);
						string etag = _Parametre(parametres, "etag") ?? "";
						_Photos[id] = new KeyValuePair<string, byte[]>(etag, corps);
						return _ReponseModule(200, _Json(new Dictionary<string, object> { { "id_polaris", id }, { "etag", etag } }));
					}

				case "api_enqueueJob":
					return _EnfilerTravail(methode, parametres, corps);

				case "api_run":
					return _ReponseModule(200, "{\"run\":" + _LancerTravaux() + "}");

				default:
					throw new Exception("contrôleur inconnu : " + controleur);
			}
		}

		private Reponse _EnfilerTravail(string methode, List<KeyValuePair<string, string>> parametres, byte[] corps)
		{
			string id = _Parametre(parametres, "id") ?? "";
			long debut = long.Parse(_Parametre(parametres, "startAt") ?? "0", CultureInfo.InvariantCulture);
			byte[] document;
			if (_Parametre(parametres, "partial") == "1")
			{
				// un morceau : le premier ouvre le travail, les suivants s'ajoutent à leur position
				if (methode != "PUT" || corps.Length == 0)
					throw new Exception("un morceau s'envoie en PUT");
				if (corps.Length > _ModuleMaxUpload)
					throw new Exception("morceau plus grand que max_upload");
				MemoryStream partiel;
				if (id == "")
				{
					if (debut != 0)
						throw new Exception("le premier morceau commence à 0");
					id = "job" + _ProchainTravail++;
					_TravauxPartiels[id] = partiel = new MemoryStream();
				}
				else if (!_TravauxPartiels.TryGetValue(id, out partiel))
					throw new Exception("travail inconnu : " + id);
				if (partiel.Length != debut)
					throw new Exception(string.Format("morceau à {0} attendu, reçu à {1}", partiel.Length, debut));
				partiel.Write(corps, 0, corps.Length);
				return _ReponseModule(200, _Json(new Dictionary<string, object> { { "id", id }, { "len", partiel.Length } }));
			}
			if (id != "")
			{
				// fin d'un envoi par morceaux
				MemoryStream partiel;
				if (!_TravauxPartiels.TryGetValue(id, out partiel))
					throw new Exception("travail inconnu : " + id);
				if (partiel.Length != debut)
					throw new Exception(string.Format("longueur {0} annoncée, {1} reçue", debut, partiel.Length));
				_TravauxPartiels.Remove(id);
				document = partiel.ToArray();
			}
			else
			{
				if (methode != "PUT" || corps.Length == 0)
					throw new Exception("api_enqueueJob attend le document en PUT");
				if (corps.Length > _ModuleMaxUpload)
					throw new Exception("document plus grand que max_upload : l'envoyer par morceaux");
				id = "job" + _ProchainTravail++;
				document = corps;
			}
			// le document doit se lire avant d'être accepté
			XDocument.Parse(_Utf8.GetString(_Decompresser(document)));
			_TravauxEnFile.Add(document);
			_LancerTravaux();
			return _ReponseModule(200, _Json(new Dictionary<string, object> { { "id", id }, { "len", document.Length } }));
		}

		/// <summary>
		/// Applique les documents en file au magasin du module : chaque élément de &lt;import&gt; remplace celui de même clef,
		/// ou le retire avec deleted="1". Rend le nombre de documents appliqués.
		/// </summary>
		private int _LancerTravaux()
		{
			int nb = 0;
			foreach (byte[] travail in _TravauxEnFile)
			{
				string xml = _Utf8.GetString(_Decompresser(travail));
				XElement import = XDocument.Parse(xml).Root;
				if (import == null || import.Name.LocalName != "import")
					throw new Exception("document sans <import>");
				foreach (XElement element in import.Elements())
				{
					string nom = element.Name.LocalName;
					string clef = _ClefModule(element);
					Dictionary<string, XElement> elements;
					if (!_Magasin.TryGetValue(nom, out elements))
						_Magasin[nom] = elements = new Dictionary<string, XElement>();
					if ((string)element.Attribute("deleted") == "1")
						elements.Remove(clef);
					else
						elements[clef] = new XElement(element);
				}
				_DocumentsAppliques.Add(xml);
				nb++;
			}
			_TravauxEnFile.Clear();
			return nb;
		}

		private static string _ClefModule(XElement element)
		{
			switch (element.Name.LocalName)
			{
				case "product": return (string)element.Attribute("group") ?? "";
				case "warehouse": return (string)element.Attribute("code") ?? "";
				case "stock": return ((string)element.Attribute("sku") ?? "") + "|" + ((string)element.Attribute("ean") ?? "");
				case "productdiscountplan": return ((string)element.Attribute("skus") ?? "") + "|" + ((string)element.Attribute("eans") ?? "");
				case "category": return ((string)element.Attribute("type") ?? "") + ":" + ((string)element.Attribute("ref") ?? "");
				case "customer": return (string)element.Attribute("mail") ?? "";
				default: return (string)element.Attribute("ref") ?? element.ToString();
			}
		}

		/// <summary>
		/// Le corps tel quel, ou décompressé s'il est en gzip.
		/// </summary>
		private static byte[] _Decompresser(byte[] corps)
		{
			if (corps.Length < 2 || corps[0] != 0x1f || corps[1] != 0x8b)
				return corps;
			using (MemoryStream sortie = new MemoryStream())
			{
				using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(new MemoryStream(corps), System.IO.Compression.CompressionMode.Decompress))
					gzip.CopyTo(sortie);
				return sortie.ToArray();
			}
		}

		private static string _Json(Dictionary<string, object> valeurs)
		{
			return "{" + string.Join(",", valeurs.Select(v => "\"" + v.Key + "\":" + _ValeurJson(v.Value))) + "}";
		}

		private static string _ValeurJson(object valeur)
		{
			if (valeur is bool)
				return (bool)valeur ? "true" : "false";
			if (valeur is string)
			{
				StringBuilder sb = new StringBuilder("\"");
				foreach (char c in (string)valeur)
				{
					if (c == '"' || c == '\\') sb.Append('\\').Append(c);
					else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
					else sb.Append(c);
				}
				return sb.Append('"').ToString();
			}
			return Convert.ToString(valeur, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Éléments et XML

		private Ressource _Ressource(string nom, bool creer)
		{
			Ressource ressource;
			if (!_Ressources.TryGetValue(nom, out ressource) && creer)
			{
				ressource = new Ressource();
				ressource.Nom = nom;
				ressource.Singulier = _Singulier(nom);
				_Ressources.Add(nom, ressource);
			}
			return ressource;
		}

		private static string _Singulier(string nom)
		{
			string singulier;
			if (_Singuliers.TryGetValue(nom, out singulier))
				return singulier;
			if (nom.EndsWith("ies"))
				return nom.Substring(0, nom.Length - 3) + "y";
			if (nom.EndsWith("sses") || nom.EndsWith("xes"))
				return nom.Substring(0, nom.Length - 2);
			if (nom.EndsWith("s"))
				return nom.Substring(0, nom.Length - 1);
			return nom;
		}

		/// <summary>
		/// Le texte d'un champ pour filtrer et trier : « id », le texte du champ, la première langue d'un champ traduit,
		/// « » s'il manque.
		/// </summary>
		private static string _Texte(Element element, string nom)
		{
			return _Valeurs(element, nom).FirstOrDefault() ?? "";
		}

		private static IEnumerable<string> _Valeurs(Element element, string nom)
		{
			if (nom == "id")
				return new[] { element.Id.ToString(CultureInfo.InvariantCulture) };
			XElement champ = element.Champ(nom);
			if (champ == null)
				return new[] { "" };
			List<XElement> langues = champ.Elements().Where(l => l.Name.LocalName == "language").ToList();
			if (langues.Count > 0)
				return langues.Select(l => l.Value).ToList();
			return new[] { champ.Value };
		}

		private static XElement _ChampSortie(Element element, string nom)
		{
			if (nom == "id")
				return new XElement("id", new XCData(element.Id.ToString(CultureInfo.InvariantCulture)));
			XElement champ = element.Champ(nom);
			// Un champ que l'élément n'a pas sort vide, comme une colonne vide chez PrestaShop.
			return champ == null ? new XElement(nom, new XCData("")) : new XElement(champ);
		}

		private XElement _ElementComplet(Ressource ressource, Element element)
		{
			XElement complet = new XElement(ressource.Singulier, new XElement("id", new XCData(element.Id.ToString(CultureInfo.InvariantCulture))));
			foreach (XElement champ in element.Champs)
				complet.Add(new XElement(champ));
			XElement associations = _Associations(ressource, element);
			if (associations != null)
				complet.Add(associations);
			return complet;
		}

		/// <summary>
		/// Les associations servies : celles reçues, et pour chaque association attendue de la ressource qui n'a pas été
		/// reçue, celle que PrestaShop calcule (combinations, stock_availables et images d'un produit ; order_rows d'une
		/// commande, tirées de order_details) ou une liste vide.
		/// </summary>
		private XElement _Associations(Ressource ressource, Element element)
		{
			string[][] attendues;
			_AssociationsAttendues.TryGetValue(ressource.Nom, out attendues);
			if (attendues == null && element.Associations == null)
				return null;
			XElement associations = element.Associations == null ? new XElement("associations") : new XElement(element.Associations);
			if (attendues == null)
				return associations;
			string id = element.Id.ToString(CultureInfo.InvariantCulture);
			foreach (string[] attendue in attendues)
			{
				if (associations.Elements().Any(a => a.Name.LocalName == attendue[0]))
					continue;
				XElement liste = new XElement(attendue[0], new XAttribute("nodeType", attendue[1]), new XAttribute("api", attendue[0]));
				string cle = ressource.Nom + "." + attendue[0];
				if (cle == "products.combinations")
				{
					foreach (Element declinaison in _ElementsOu("combinations", e => _Texte(e, "id_product") == id))
						liste.Add(new XElement("combination", new XAttribute(_Xlink + "href", Url + "combinations/" + declinaison.Id), new XElement("id", new XCData(declinaison.Id.ToString(CultureInfo.InvariantCulture)))));
				}
				else if (cle == "products.stock_availables")
				{
					foreach (Element stock in _ElementsOu("stock_availables", e => _Texte(e, "id_product") == id))
						liste.Add(new XElement("stock_available", new XAttribute(_Xlink + "href", Url + "stock_availables/" + stock.Id),
							new XElement("id", new XCData(stock.Id.ToString(CultureInfo.InvariantCulture))),
							new XElement("id_product_attribute", new XCData(_Texte(stock, "id_product_attribute")))));
				}
				else if (cle == "products.images")
				{
					SortedDictionary<long, Image> images;
					if (_Images.TryGetValue(element.Id, out images))
						foreach (long image in images.Keys)
							liste.Add(new XElement("image", new XAttribute(_Xlink + "href", Url + "images/products/" + id + "/" + image), new XElement("id", new XCData(image.ToString(CultureInfo.InvariantCulture)))));
				}
				else if (cle == "orders.order_rows")
				{
					liste = new XElement("order_rows", new XAttribute("nodeType", "order_row"), new XAttribute("virtualEntity", "true"));
					foreach (Element detail in _ElementsOu("order_details", e => _Texte(e, "id_order") == id))
					{
						XElement ligne = new XElement("order_row", new XElement("id", new XCData(detail.Id.ToString(CultureInfo.InvariantCulture))));
						foreach (string champ in new[] { "product_id", "product_attribute_id", "product_quantity", "product_name", "product_reference", "product_ean13", "product_upc", "product_price", "unit_price_tax_incl", "unit_price_tax_excl" })
							ligne.Add(new XElement(champ, new XCData(_Texte(detail, champ))));
						liste.Add(ligne);
					}
				}
				associations.Add(liste);
			}
			return associations;
		}

		private IEnumerable<Element> _ElementsOu(string nom, Func<Element, bool> condition)
		{
			Ressource ressource;
			if (!_Ressources.TryGetValue(nom, out ressource))
				return new Element[0];
			return ressource.Elements.Values.Where(condition).ToList();
		}

		private static Dictionary<string, string> _Copie(Element element)
		{
			Dictionary<string, string> copie = new Dictionary<string, string>();
			copie["id"] = element.Id.ToString(CultureInfo.InvariantCulture);
			foreach (XElement champ in element.Champs)
				copie[champ.Name.LocalName] = champ.Elements().Any() ? _XmlInterieur(champ) : champ.Value;
			if (element.Associations != null)
				copie["associations"] = _XmlInterieur(element.Associations);
			return copie;
		}

		private static string _XmlInterieur(XElement element)
		{
			return string.Concat(element.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
		}

		private static XElement _LireFragment(string xml)
		{
			try
			{
				return XElement.Parse("<fragment xmlns:xlink=\"" + _Xlink.NamespaceName + "\">" + xml + "</fragment>");
			}
			catch (XmlException e)
			{
				throw new ArgumentException("XML invalide : " + e.Message, "fields", e);
			}
		}

		private static XElement _LireAssociations(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
				return new XElement("associations");
			XElement fragment = _LireFragment(xml);
			List<XElement> enfants = fragment.Elements().ToList();
			if (enfants.Count == 1 && enfants[0].Name.LocalName == "associations")
				fragment = enfants[0];
			XElement associations = new XElement("associations");
			foreach (XElement association in fragment.Elements())
				associations.Add(_Copier(association));
			return associations;
		}

		private static Reponse _ReponseXml(int statut, params XElement[] contenu)
		{
			XElement racine = new XElement("prestashop", new XAttribute(XNamespace.Xmlns + "xlink", _Xlink.NamespaceName), contenu);
			XmlWriterSettings reglages = new XmlWriterSettings();
			reglages.Encoding = _Utf8;
			reglages.Indent = true;
			reglages.IndentChars = "\t";
			reglages.NewLineChars = "\n";
			Reponse reponse = new Reponse();
			reponse.Statut = statut;
			using (MemoryStream flux = new MemoryStream())
			{
				using (XmlWriter ecrivain = XmlWriter.Create(flux, reglages))
					new XDocument(racine).Save(ecrivain);
				reponse.Octets = flux.ToArray();
			}
			return reponse;
		}

		/// <summary>
		/// Le corps d'erreur de PrestaShop : &lt;prestashop&gt;&lt;errors&gt;&lt;error&gt;&lt;code&gt;…&lt;message&gt;….
		/// </summary>
		private static Reponse _ReponseErreur(int statut, int code, string message)
		{
			Reponse reponse = _ReponseXml(statut, new XElement("errors", new XElement("error",
				new XElement("code", new XCData(code.ToString(CultureInfo.InvariantCulture))),
				new XElement("message", new XCData(message)))));
			reponse.Resume = message;
			return reponse;
		}

		#endregion
	}
}
