/*
 * Connects a local retail database to a PrestaShop shop through the shop's XML web service. The
 * constructor probes the shop URL, checks the reported version and the API rights, and builds the
 * exporters. The public jobs push stocks, prices, promotions, the catalogue and unpublishing to
 * the shop, and pull customers, addresses and orders back into local sales. Every shop read goes
 * through ReadValues or ReadURL: these buffer the HTTP response and pass either an XmlReader or a
 * per-element value dictionary to a callback. Long jobs page through local SQL with a
 * (modification time, key) cursor kept in a mapping category, advancing it after each batch of
 * about 100 items so an interrupted run resumes there. Jobs of one kind are serialised per shop
 * URL through shared lock objects taken with a one-second TryEnter.
 */
using LoadResources;
using logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using TemplateObjet;
using TemplateObjet.API;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using NetworkLayer.Utilitaires;
using System.ComponentModel;
using sydaZo.PrestaShop.Exporters;
using sydaZo.PrestaShop.Objects;
using sydaZo.PrestaShop.Types;
using ralrifen_Ventes;
using ralrifen_Clients;
using ralrifen_GestionStock;
using ralrifen_GestionStock.QueVeuxTu;
using sydaZo.PrestaShop.Sync;
using NetworkLayer;
using norroZo.Utilitaire;
using TemplateObjet.SQL;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// One instance serves one site configuration. Construction makes several network calls and
	/// throws LException when the shop is unreachable, too old, lacks API rights or has no usable
	/// root category. After construction the instance is ready for the Sync*, Import* and Mark*
	/// methods.
	/// </summary>
	public class PrestaShopWebService
	{

		/// <summary>
		/// Number of local rows fetched by one cursor query in SyncPromos and Depublication. Each
		/// result is then cut into shop batches of SyncPromosPrestaShopWindowSize rows, so 10000
		/// rows become up to 100 batches of 100.
		/// </summary>
		const int SyncPromosPolarisWindowSize = 10000;
		const int SyncPromosPrestaShopWindowSize = 100;
		/// <summary>
		/// Stock rows per shop batch. Each batch's codes go into one filter list, so this also
		/// bounds how many values a single web service request carries.
		/// </summary>
		const int SyncStocksPrestaShopWindowSize = 100;
		/// <summary>
		/// Local rows read by one SyncStocks cursor query before the outer loop queries again from
		/// the advanced cursor.
		/// </summary>
		const int SyncStocksPolarisWindowSize = 10000;

		/// <summary>
		/// Six lock objects taken from _ObjsSyncByURL, so every instance whose final URL is the
		/// same shares them. Slot 0 is used by both SyncStocks and SyncPromos, so those two never
		/// run at once for a shop. Slot 1 is used by SyncProducts, slot 2 by ImportSales, slot 3 by
		/// SyncClients and slot 5 by Depublication.
		/// </summary>
		internal object[] _ObjsSync;


		/// <summary>
		/// Permissions of one API resource, built from the get/put/post/head/delete attributes of
		/// the root listing. The composite values are unions: READ 0x09 is GET|HEAD, WRITE 0x16 is
		/// UPDATE|CREATE|DELETE, READWRITE 0x0f is GET|UPDATE|CREATE|HEAD, and ALL 0x1f holds all
		/// five bits. The Description texts are lower-cased into the rights error message.
		/// </summary>
		[Flags]
		public enum PrestaRights
		{
			[Description("Aucun")]
			NONE = 0x00,
			[Description("Voir (GET)")]
			GET = 0x01,
			[Description("Modifier (PUT)")]
			UPDATE = 0x02,
			[Description("Ajouter (POST)")]
			CREATE = 0x04,
			[Description("Aperçu (HEAD)")]
			HEAD = 0x08,
			[Description("Suppression (DELETE)")]
			DELETE = 0x10,
			[Description("Lecture (GET + HEAD)")]
			READ = 0x09,
			[Description("Ecriture (POST + PUT + DELETE)")]
			WRITE = 0x16,
			[Description("Lecture/Ecriture (POST + PUT + GET)")]
			READWRITE = 0x0f,
			[Description("Tous les droits")]
			ALL = 0x1f
		}

		/// <summary>
		/// Keys in the "globalVar" mapping category that hold the last import marks. Slot 1 is for
		/// customers, 6 for addresses, 7 for orders and 8 for the reserved-stock start, which is
		/// read through GetLastSalesImport.
		/// </summary>
		private const int _GLOBAL_VAR_IMPORT_CLIENT = 1;
		private const int _GLOBAL_VAR_IMPORT_ADRESSE = 6;

		private const int _GLOBAL_VAR_IMPORT_ORDER = 7;

		private const int _GLOBAL_VAR_RESERVED_STOCK_START = 8;

		public static readonly Version Version14 = new Version("1.4");
		public static readonly Version Version15 = new Version("1.5");
		public static readonly Version Version16 = new Version("1.6");

		/// <summary>
		/// Shared with the exporters. Its _SpecificConfig.URL can be rewritten by the constructor
		/// when the shop redirects.
		/// </summary>
		public readonly PrestaShopWebSiteConfiguration Configuration;

		/// <summary>
		/// Level depth of the root category, set either from the configured root category or as a
		/// side effect of CatchRootCategory.
		/// </summary>
		private int _RootCategoryDepth;

		/// <summary>
		/// All exporters are created in the constructor. InformationsEtendues, CollectionExporter,
		/// SaisonExporter and RFSExporter stay null unless ActivateProductsDetailedInformations is
		/// set, which is why MarkResyncAll and SyncProducts check for null.
		/// </summary>
		internal readonly EMarque MarqueExporter;
		internal readonly ETaille TailleExporter;
		internal readonly EModeleArticle Modele_ArticleExporter;
		internal readonly EModele Modele_SimpleExporter;
		internal readonly EModele Modele_OneExporter;
		internal readonly EModele Modele_MultipleExporter;
		internal readonly ENiveauJumeles NiveauJumele;
		internal readonly ENiveau[] NiveauExporter;
		internal readonly EProductOption ProductOptionExporter;
		internal readonly EInfosEtendues InformationsEtendues;
		internal readonly ECategorie CategorieFixeExporter;
		internal readonly ECategorie CategorieRayonExporter;
		internal readonly ECategorie CategorieFamilleExporter;
		internal readonly ECategorie CategorieRFSExporter;
		internal readonly ECategorie CategorieNoExporter;
		internal readonly ETag TagExporter;
		internal readonly EPays PaysExporter;
		internal readonly ECustomer ClientExporter;
		internal readonly EAdresse AdresseExporter;
		internal readonly EArticle ArticleExporter;
		internal readonly EInfosEtenduesCollection CollectionExporter;
		internal readonly EInfosEtenduesSaison SaisonExporter;
		internal readonly EInfosEtenduesRFS RFSExporter;

		/// <summary>
		/// Maps local numbers to shop IDs under the name "PrestaShop-{NoSite}". Its categories also
		/// store the sync cursors ("*_syncinfo") and the globalVar import marks.
		/// </summary>
		public readonly MegaMappage Mappage;

		internal ContexteMetier _Ctx;

		/// <summary>
		/// Stays at 0.0 until the constructor reads the PSWS-Version response header. Every later
		/// version comparison depends on that value.
		/// </summary>
		private Version _Version = new Version();

		public Version Version
		{
			get { return _Version; }
		}

		public int RootCategoryDepth
		{
			get { return _RootCategoryDepth; }
		}

		/// <summary>
		/// Callback for ReadURL. It receives the reader positioned on the response node just below
		/// the prestashop root.
		/// </summary>
		public delegate void URLReaderHandler(XmlReader xmlReader);
		/// <summary>
		/// Callback for ReadValues. It is called once per list element, with the requested child
		/// values keyed by name.
		/// </summary>
		public delegate void URLSimpleReaderHandler(Dictionary<string, string> xmlValues);

		/// <summary>
		/// Minimum supported release per branch. The first entry is the overall floor; each entry
		/// also applies to shops whose major and minor match it.
		/// </summary>
		public static readonly Version[] MinVersions = new Version[] { new Version("1.4.11"), new Version("1.5.6.2"), new Version("1.6.0.14") };
		
		/// <summary>
		/// Returns false, so the import loops request no date sort and save their progress mark
		/// only once, after the whole loop.
		/// </summary>
		public bool canServerSupportBigSort()
		{
			return false;
		}

		/// <summary>
		/// Static, so separate instances created for the same shop URL share one lock array.
		/// </summary>
		private static ConcurrentDictionary<string, object[]> _ObjsSyncByURL = new ConcurrentDictionary<string, object[]>();

		/// <summary>
		/// Per-instance guard for ImportCustomers. Monitor locks are reentrant, so ImportAddresses
		/// can call ImportCustomers on the same thread while this lock is already held.
		/// </summary>
		private Object _ImportCustomerSyncObj = new Object();
		
		public PrestaShopWebService(ContexteMetier ctx, PrestaShopWebSiteConfiguration configuration, bool dontCheckCategory = false)
		{
			_Ctx = ctx;

			Configuration = configuration;
			Mappage = new MegaMappage(ctx, string.Format("PrestaShop-{0}", Configuration.NoSite), MegaMappageMode.TranslateAll);
			if (!Configuration.Inited)
				Configuration.Init(ctx, this);

			Dictionary<String, PrestaRights> rights;
			// Follows redirects by hand to find the final API address and reads the version
			// header, then checks that the shop shows PHP errors.
			using (_Ctx.Logs.Do("Interrogation version PrestaShop"))
			{
				string originalURL = Configuration._SpecificConfig.URL;

				// Auto-redirect is off, so 301, 302 and 307 answers reach the code below. The
				// configured URL is rewritten to the final location, which all later requests and
				// the lock lookup use.
				var webr = CreateWebClient(false);

				int countMax = 10;
				bool toFinish = false;
				while (!toFinish)
				{
					// The check runs before the decrement. With countMax at 10, ten requests are
					// allowed and the eleventh pass throws.
					if (countMax-- <= 0)
						throw new Exception("Trop de redirections dans l'appel PrestaShop au serveur");

					WebResponse response = null;
					var req = webr.GetWebRequest(Configuration._SpecificConfig.URL);
					try
					{
						req.Method = "GET";
						response = req.GetResponse();
						var httpResponse = response as HttpWebResponse;
						if (httpResponse != null)
						{
							if (httpResponse.StatusCode == HttpStatusCode.MovedPermanently || httpResponse.StatusCode == HttpStatusCode.Found || httpResponse.StatusCode == HttpStatusCode.TemporaryRedirect || httpResponse.StatusCode == HttpStatusCode.MovedPermanently)
							{
								// The first Location value replaces the configured URL, and the
								// loop requests that address next.
								var vals = httpResponse.Headers.GetValues("Location");
								if (vals.Length < 1)
									throw new Exception("redirection demandée mais non fournie");
								Configuration._SpecificConfig.URL = vals[0];
							}
							else
							{
								toFinish = true;
								// The shop identifies itself through the PSWS-Version header. A
								// final response without the header means the address is not a
								// PrestaShop web service, and the body is logged in debug mode.
								string version = httpResponse.Headers.Get("PSWS-Version");
								if (version != null && version != "")
									_Version = new Version(version);
								else
								{
									DebugResponse(ctx.Logs, response);
									throw new LException("aucun site Prestashop trouvé à cette adresse (version manquante)");
								}
							}
						}
					}
					catch (WebException e)
					{
						string example = "";
						// Adds a hint to the error message when either the current or the original
						// URL ends with /api.
						if (Configuration._SpecificConfig.URL.EndsWith("/api") || Configuration._SpecificConfig.URL.EndsWith("/api/") || originalURL.EndsWith("/api") || originalURL.EndsWith("/api/"))
							example = "(ne mettez pas /api à la fin de l'adresse, le point l'ajoute de lui-même)";
						DebugResponse(ctx.Logs, e.Response);
						throw new LException("Erreur à l'initialisation du pont : «{0}», êtes-vous sûr d'avoir bien renseigné l'URL ? {1}", e.Message, example);
					}
					finally
					{
						if (response != null)
							response.Close();
					}
				}

				// From here on, requests use the cached client that follows redirects
				// automatically.
				webr = GetWebClient();
				string res = null;
				try
				{
					// Requests a resource that does not exist. When the error response carries a
					// body, that body is read too.
					res = webr.DownloadString(Configuration._SpecificConfig.URL + "/ERRORTEST");
				}
				catch (WebException e)
				{
					HttpWebResponse httpResponse = e.Response as HttpWebResponse;
					if (httpResponse != null)
					{
						Stream dataStream = httpResponse.GetResponseStream();
						using (StreamReader reader = new StreamReader(dataStream))
							res = reader.ReadToEnd();
					}
				}
				// If the body contains PHP's placeholder text for hidden errors, the bridge
				// refuses to continue.
				if (res != null && res.ToLower().Contains("to see this error please display the php errors"))
					throw new LException("Le pont PrestaShop nécessite que vous activiez l'affichage des erreurs PHP sur l'API de PrestaShop");
				
			}

			if (Version < MinVersions[0])
				throw new LException("Le pont PrestaShop n'est compatible qu'à partir de la version {1} de PrestaShop. Votre système indique qu'il est en version {0}", Version, MinVersions[0]);
			foreach (var ver in MinVersions)
				if (Version.Major == ver.Major && Version.Minor == ver.Minor && Version < ver)
					throw new LException("Le pont PrestaShop n'est compatible qu'à partir de la version {1} de PrestaShop {2}.{3}. Votre système indique qu'il est en version {0}", Version, ver, ver.Major, ver.Minor);

			
			rights = new Dictionary<String, PrestaRights>();
			// Reads the root listing. ReadHeader leaves the reader on the api element at depth 1,
			// so each resource element is at depth 2. If a resource appears twice, the later
			// element's flags replace the earlier ones.
			ReadURL("", delegate (XmlReader xmlReader)
			{
				if (!SkipToXmlElement(xmlReader, "api"))
					throw new LException("Erreur pendant la lecture des droits : réponse non attendue !");
				do
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Depth == 2)
					{
						string tag = xmlReader.LocalName.Trim();
						PrestaRights right = PrestaRights.NONE;
						if (xmlReader.HasAttributes)
						{
							if (xmlReader.GetAttribute("get") == "true")
								right |= PrestaRights.GET;
							if (xmlReader.GetAttribute("put") == "true")
								right |= PrestaRights.UPDATE;
							if (xmlReader.GetAttribute("head") == "true")
								right |= PrestaRights.HEAD;
							if (xmlReader.GetAttribute("delete") == "true")
								right |= PrestaRights.DELETE;
							if (xmlReader.GetAttribute("post") == "true")
								right |= PrestaRights.CREATE;
						}
						if (rights.ContainsKey(tag))
							rights[tag] = right;
						else
							rights.Add(tag, right);
					}
				}
				while (xmlReader.Read());
			});
			// Rights every shop must grant. A resource missing from the listing counts as NONE.
			Dictionary<string, PrestaRights> mustexists = new Dictionary<string, PrestaRights>();
			mustexists.Add("tax_rule_groups", PrestaRights.READ);
			mustexists.Add("taxes", PrestaRights.READ);
			mustexists.Add("states", PrestaRights.READ);
			mustexists.Add("stock_movement_reasons", PrestaRights.READ);
			mustexists.Add("languages", PrestaRights.READ);
			mustexists.Add("currencies", PrestaRights.READ);
			mustexists.Add("configurations", PrestaRights.READ);
			mustexists.Add("orders", PrestaRights.READ);
			mustexists.Add("order_details", PrestaRights.READ);
			mustexists.Add("order_states", PrestaRights.READ);
			mustexists.Add("order_histories", PrestaRights.READ);

			mustexists.Add("addresses", PrestaRights.READWRITE);
			mustexists.Add("categories", PrestaRights.READWRITE);
			mustexists.Add("combinations", PrestaRights.READWRITE);
			mustexists.Add("countries", PrestaRights.READWRITE);
			mustexists.Add("customers", PrestaRights.READWRITE);
			mustexists.Add("images", PrestaRights.ALL);
			mustexists.Add("manufacturers", PrestaRights.READWRITE);
			mustexists.Add("suppliers", PrestaRights.READWRITE);
			mustexists.Add("price_ranges", PrestaRights.READWRITE);
			mustexists.Add("product_feature_values", PrestaRights.READWRITE);
			mustexists.Add("product_features", PrestaRights.READWRITE);
			mustexists.Add("product_option_values", PrestaRights.READWRITE);
			mustexists.Add("product_options", PrestaRights.READWRITE);
			mustexists.Add("products", PrestaRights.READWRITE);
			mustexists.Add("tags", PrestaRights.READWRITE);
			// Before 1.5, stock is changed by creating stock_movements. From 1.5, stock_availables
			// is read and updated, and product_suppliers must be read-write for _SyncStocksV5, Map
			// and Depublication.
			if (Version < Version15)
				mustexists.Add("stock_movements", PrestaRights.CREATE);
			else
			{
				mustexists.Add("stock_availables", PrestaRights.GET | PrestaRights.UPDATE | PrestaRights.HEAD);
				mustexists.Add("product_suppliers", PrestaRights.READWRITE);
			}
			foreach (var me in mustexists)
			{
				PrestaRights right = PrestaRights.NONE;
				if (rights.ContainsKey(me.Key))
					right = rights[me.Key];
				// Every required bit must be present. For example, products granted only get gives
				// GET & READWRITE = GET, which differs from READWRITE, so the constructor throws.
				if ((right & me.Value) != me.Value)
					throw new LException("Droits d'accès API incorrects : le fichier \"{0}\" doit être disponible en {1} mais est actuellement fourni en {2}", me.Key, me.Value.ReturnDescription().ToLower(), right.ReturnDescription().ToLower());
			}

			// Keyed by the final URL after redirects. GetOrAdd keeps a single array per key even
			// if the factory runs more than once under contention.
			_ObjsSync = _ObjsSyncByURL.GetOrAdd(configuration._SpecificConfig.URL, delegate (string k)
			{
				return new object[]
				{
					new Object(),
					new Object(),
					new Object(),
					new Object(),
					new Object(),
					new Object()
				};
			});
			
			// Supplier IDs are resolved only when a language ID is configured. _SyncStocksV5, Map
			// and Depublication later filter product_suppliers by these IDs.
			if (Configuration._SpecificConfig != null && Configuration._SpecificConfig.LangID >= 0)
			{
				Configuration._PrestaShopSupplierID = new ESupplier(this).AssureExistsOnPrestashopFor(1);
				Configuration._PrestaShopRecuperationSupplierID = new ESupplier(this).AssureExistsOnPrestashopFor(2);
			}
			MarqueExporter = new EMarque(this);
			TailleExporter = new ETaille(this);
			ProductOptionExporter = new EProductOption(this);
			Modele_ArticleExporter = new EModeleArticle(this);
			Modele_SimpleExporter = new EModele(this, EModele.Mode.Normal);
			Modele_OneExporter = new EModele(this, EModele.Mode.OneReferenceOnly);
			Modele_MultipleExporter = new EModele(this, EModele.Mode.MultiReferenceOnly);
			
			NiveauJumele = new ENiveauJumeles(this);
			// Four level exporters, built for levels 1 to 4. SyncProducts runs them unless the
			// twin-level option is set.
			NiveauExporter = new ENiveau[4];
			for (int i = 0; i < NiveauExporter.Length; ++i)
				NiveauExporter[i] = new ENiveau(this, i + 1);
			
			TagExporter = new ETag(this);
			PaysExporter = new EPays(this);
			ClientExporter = new ECustomer(this);
			AdresseExporter = new EAdresse(this);
			ArticleExporter = new EArticle(this);

			CategorieFixeExporter = new ECategorie(this, ECategorie.Mode.Fixe, 1);
			CategorieRayonExporter = new ECategorie(this, ECategorie.Mode.Rayon, 1);
			CategorieFamilleExporter = new ECategorie(this, ECategorie.Mode.Famille, 1);
			CategorieRFSExporter = new ECategorie(this, ECategorie.Mode.RFS, 1);
			// Only this category exporter uses the configured CategoryIndex; the others are fixed
			// to index 1.
			CategorieNoExporter = new ECategorie(this, ECategorie.Mode.Categorie, Configuration.Config.CategoryIndex);

			try
			{
				// With no configured root category, the first category below parent "0" is taken
				// as root. For 1.6 and later the search goes one level deeper, and the result is
				// saved into the configuration.
				if (Configuration._SpecificConfig.RootCategoryID == null || Configuration._SpecificConfig.RootCategoryID == "")
				{

					string rootCategoryID = null;

					if (_Version < Version16)
						rootCategoryID = CatchRootCategory("0");
					else
						if (_Version >= Version16)
					{
						rootCategoryID = CatchRootCategory("0");
						rootCategoryID = CatchRootCategory(rootCategoryID);
					}

					// CatchRootCategory returns null when neither the parent filter nor the
					// self-parent fallback finds a category.
					if (rootCategoryID == null || rootCategoryID == "")
						throw new LException("Aucune catégorie parente trouvée sur le système, merci de créer une catégorie 'accueil'");

					Configuration._SpecificConfig.RootCategoryID = rootCategoryID;
				}
				else
				{
					var cat = new PrestaShop.Objects.Category(this);
					if (!cat.Load(Configuration._SpecificConfig.RootCategoryID))
						throw new LException("La catégorie racine n'a pas été trouvée sur le système !");
					// With a configured root category, the depth comes from loading that category
					// instead of from CatchRootCategory.
					_RootCategoryDepth = cat.LevelDepth.Value;
				}
			}
			catch
			{
				// When dontCheckCategory is true, any exception from the root-category block is
				// swallowed. RootCategoryID and _RootCategoryDepth then keep whatever they held.
				if (!dontCheckCategory)
					throw;
			}

			if ((Configuration.Config.Options & PSSOptions.ActivateProductsDetailedInformations) > 0)
			{
				InformationsEtendues = new EInfosEtendues(this);
				CollectionExporter = new EInfosEtenduesCollection(this);
				SaisonExporter = new EInfosEtenduesSaison(this);
				RFSExporter = new EInfosEtenduesRFS(this);
			}
		}

		/// <summary>
		/// Logs the HTTP status and a cleaned body, only when the log is in debug mode. It reads
		/// the response stream, so callers use it just before throwing.
		/// </summary>
		private void DebugResponse(ULog log, WebResponse response)
		{
			if (log.DebugMode)
			{
				var httpResponse = response as HttpWebResponse;
				if (httpResponse != null)
				{
					StringBuilder sb = new StringBuilder();
					using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
					{
						// Stops reading after 1,000,000 characters. A line containing "<body"
						// clears what was gathered and keeps only the text after the tag's ">".
						// Reading ends at "</body>".
						while (!reader.EndOfStream && sb.Length < 1000000)
						{
							string s = reader.ReadLine();
							if (s.Contains("<body"))
							{
								sb.Clear();
								var idx = s.IndexOf("<body");
								idx = s.IndexOf(">", idx);
								if (idx > 0)
									sb.Append(s.Substring(idx + 1));
							}
							else if (s.Contains("</body>"))
							{
								sb.Append(s.Substring(0, s.IndexOf("</body>")));
								break;
							}
							else
								sb.AppendLine(s);
						}
					}
					// The regex's dot does not match newlines, so only script blocks that open and
					// close on one line are replaced. The log keeps at most 10000 characters.
					string cleanup = new Regex("<script(.*)</script>").Replace(sb.ToString(), "**beeep**");
					log.Debug("Code réponse HTTP : {0}", (int)httpResponse.StatusCode);
					log.Debug("Corps réponse HTTP : {0}", FormatString.Trunc(cleanup, 10000));
				}
			}
		}

		/// <summary>
		/// Tax ID to rate as a fraction: a shop rate of 20 is stored as 0.2. The cache is filled
		/// lazily by GetTauxTaxeWithID.
		/// </summary>
		internal readonly Dictionary<string, decimal> _TauxTaxes = new Dictionary<string, decimal>();
		void RefreshTaxes()
		{
			// Clears and rebuilds the whole cache from the shop's taxes list. Only the first rate
			// seen for an ID is kept.
			_TauxTaxes.Clear();
			var taxe = new Taxe(this);
			taxe.ForEach(delegate
			{
				if (!_TauxTaxes.ContainsKey(taxe.ID))
					_TauxTaxes.Add(taxe.ID, taxe.Rate.Value / 100m);
			});
		}

		/// <summary>
		/// Returns the cached fraction. An unknown ID triggers one full refresh. A null, empty or
		/// still unknown ID gives 0, so the caller's factor 1 + rate becomes 1.
		/// </summary>
		public decimal GetTauxTaxeWithID(string idTaxe)
		{
			if (idTaxe == null || idTaxe == "")
				return 0m;

			if (!_TauxTaxes.ContainsKey(idTaxe))
			{
				RefreshTaxes();
				if (!_TauxTaxes.ContainsKey(idTaxe))
					return 0m;
			}
			return _TauxTaxes[idTaxe];
		}

		/// <summary>
		/// Walks the categories whose parent is parentCat and keeps the first one. If none is
		/// found, it walks all categories for one that is its own parent. It also sets
		/// _RootCategoryDepth from whichever category it keeps.
		/// </summary>
		private string CatchRootCategory(string parentCat)
		{
			string rootCategoryID = null;
			bool found = false;
			var cat = new PrestaShop.Objects.Category(this);
			cat.ForEach(delegate
			{
				if (!found)
				{
					rootCategoryID = cat.ID;
					_RootCategoryDepth = cat.LevelDepth.Value;
					found = true;
				}
			}, new WhereAssociator
			{
				new FilterRange("id_parent", parentCat)
			});

			if (!found)
			{
				cat.ForEach(delegate
				{
					if (!found && cat.ID == cat.ParentCategoryID.Value)
					{
						rootCategoryID = cat.ID;
						_RootCategoryDepth = cat.LevelDepth.Value;
						found = true;
					}
				});
			}
			return rootCategoryID;
		}

		/// <summary>
		/// Authenticates to the URL's host with the API key as user name and an empty password.
		/// </summary>
		HttpClient CreateWebClient(bool autoRedirect = true)
		{
			HttpClient webClient = new HttpClient();
			var uri = new Uri(Configuration._SpecificConfig.URL);
			webClient.SetCredentials(uri.Host, Configuration._SpecificConfig.APIKey, "");
			webClient.AllowAutoRedirect = autoRedirect;

			return webClient;
		}

		HttpClient _WebClient;
		/// <summary>
		/// Creates the auto-redirecting client on first use and reuses it afterwards. ReadHeader
		/// passes this field to the exceptions it builds.
		/// </summary>
		public HttpClient GetWebClient()
		{
			return _WebClient = _WebClient ?? CreateWebClient();
		}

		/// <summary>
		/// Copies the whole response into a temporary stream before any XML parsing starts. It
		/// always closes sourceStream. The caller owns and must dispose the returned stream, which
		/// is rewound to position 0.
		/// </summary>
		public Stream CopyAndCloseToTmpStream(Stream sourceStream)
		{
			Stream intermediate = TmpStream.CreateWithMb(10);
			using (_Ctx.Logs.Do("rappatriement réponse"))
			{
				try
				{
					byte[] buffer = new byte[65536];
					int i;
					Int64 current = 0;
					do
					{
						i = sourceStream.Read(buffer, 0, buffer.Length);
						if (i > 0)
						{
							current += i;
							// Progress shows the running total in kilobytes; for example, after
							// two full 65536-byte reads it shows 128ko.
							_Ctx.Logs.DoStep("{0}ko", current / 1024);
							intermediate.Write(buffer, 0, i);
						}
					}
					while (i > 0);
				}
				catch
				{
					// On any read or write failure both streams are closed and the exception is
					// rethrown, so no half-filled buffer escapes.
					intermediate.Close();
					sourceStream.Close();
					throw;
				}

				intermediate.Seek(0, SeekOrigin.Begin);
				sourceStream.Close();

				return intermediate;
			}
		}

		/// <summary>
		/// UTF-8 without a byte-order mark. CloseOutput is false so the caller keeps ownership of
		/// the target stream, and Auto conformance allows writing fragments.
		/// </summary>
		public XmlWriterSettings GetDefaultXmlWriterSettings()
		{
			return new XmlWriterSettings()
			{
				Encoding = new UTF8Encoding(false),
				CloseOutput = false,
				Indent = true,
				NewLineChars = "\r\n",
				IndentChars = "\t",
				ConformanceLevel = ConformanceLevel.Auto
			};
		}

		/// <summary>
		/// Picks the text for the configured language ID from a multi-language value.
		/// </summary>
		public string GetCurrentLangOf(PrestaShopLocalizedString str)
		{
			return str.GetValue(Configuration.Config.LangID);
		}

		/// <summary>
		/// Builds the request as base URL + listName + "/?display=[a,b]", then each filter's query
		/// part, then urlAddon, then "&amp;sort=[...]". For each element named elementName it
		/// collects the requested child values and calls the handler. A WebException becomes a
		/// PrestaShopException.
		/// </summary>
		public void ReadValues(String listName, String elementName, IEnumerable<String> valuesName, URLSimpleReaderHandler xmlReaderHandler, string urlAddon = null, IEnumerable<IFilter> filters = null, string sorts = null)
		{
			var webClient = GetWebClient();

			StringBuilder surl = new StringBuilder();
			surl.Append(Configuration._SpecificConfig.URL);
			surl.Append(listName);
			surl.Append("/?display=[");
			
			Dictionary<string, string> data = new Dictionary<string, string>();

			foreach (var valn in valuesName)
			{
				// Duplicate value names are written to the display list only once.
				if (!data.ContainsKey(valn))
				{
					if (data.Count > 0)
						surl.Append(",");
					surl.Append(valn);
					data.Add(valn, null);
				}
			}

			surl.Append("]");

			if (filters != null)
				foreach (var filter in filters)
					filter.CompleteQuery(surl);

			if (urlAddon != null)
				surl.Append(urlAddon);

			if (sorts != null)
			{
				surl.Append("&sort=[");
				surl.Append(sorts);
				surl.Append("]");
			}
			try
			{
				using (Stream intermediateStream = CopyAndCloseToTmpStream(webClient.OpenRead(surl.ToString())))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.IgnoreWhitespace = true;
					settings.IgnoreComments = true;

					using (XmlReader xmlReader = XmlReader.Create(intermediateStream, settings))
					{
						ReadHeader(xmlReader, intermediateStream);
						// Child names are lower-cased before lookup, so requested names must be
						// lower case to be filled. Values are reset to null for each element, so a
						// child missing from one element never keeps the previous element's value.
						while (SkipToXmlElement(xmlReader, elementName))
						{
							foreach (var name in valuesName)
								data[name] = null;

							do
							{
								if (xmlReader.NodeType == XmlNodeType.Element)
								{
									string vname = xmlReader.LocalName.ToLower().Trim();
									if (data.ContainsKey(vname))
									{
										// ReadElementContentAsString already moves past the
										// element, so continue skips the extra Read used for other
										// nodes.
										data[vname] = xmlReader.ReadElementContentAsString();
										continue;
									}
									else
										if (!xmlReader.Read())
										break;
								}
								else
									if (!xmlReader.Read())
									break;
							}
							while (!(xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.LocalName == elementName));

							// The same dictionary instance is passed for every element and
							// overwritten afterwards. A handler must copy any value it keeps.
							xmlReaderHandler(data);
						}
					}
				}
			}
			catch (WebException ex)
			{
				throw new PrestaShopException(ex);
			}
		}

		/// <summary>
		/// Reads the path relative to the base URL, buffers and checks the response header, and
		/// hands the reader to the handler. A WebException becomes a PrestaShopException.
		/// </summary>
		public void ReadURL(string url, URLReaderHandler xmlReaderHandler)
		{
			var webClient = GetWebClient();

			StringBuilder surl = new StringBuilder();
			surl.Append(Configuration._SpecificConfig.URL);
			surl.Append(url);
			try
			{
				using (Stream intermediateStream = CopyAndCloseToTmpStream(webClient.OpenRead(surl.ToString())))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.IgnoreWhitespace = true;
					settings.IgnoreComments = true;

					using (XmlReader xmlReader = XmlReader.Create(intermediateStream, settings))
					{
						ReadHeader(xmlReader, intermediateStream);
						xmlReaderHandler(xmlReader);
					}
				}
			}
			catch (WebException ex)
			{
				throw new PrestaShopException(ex);
			}
		}

		/// <summary>
		/// Returns true at once when the reader already sits on the named element; otherwise reads
		/// forward to the next element with that name.
		/// </summary>
		public bool SkipToXmlElement(XmlReader reader, string localName)
		{
			if (reader != null && reader.NodeType == XmlNodeType.Element && reader.LocalName == localName)
				return true;
			return SkipToNextXmlElement(reader, localName);
		}

		/// <summary>
		/// Reads forward to the next element of any name when localName is null, or of the given
		/// name otherwise. Returns false when the input ends first.
		/// </summary>
		public bool SkipToNextXmlElement(XmlReader reader, string localName = null)
		{
			do
			{
				if (!reader.Read())
					return false;
			}
			while (reader.NodeType != XmlNodeType.Element
					|| (localName != null && reader.LocalName != localName));

			return true;
		}

		/// <summary>
		/// Moves to the first element, requires it to be "prestashop" in any case, then moves to
		/// the following element, which is the actual response node. A read failure or an
		/// unexpected shape raises PrestaShopReponseNonAttendue built with the client and the
		/// buffered stream.
		/// </summary>
		public void ReadHeader(XmlReader reader, Stream inputStream)
		{
			while (reader.NodeType != XmlNodeType.Element)
			{
				try
				{
					if (!reader.Read())
						throw new PrestaShopReponseNonAttendue("Réponse prestashop erronée : noeud principal XML introuvable", _WebClient, inputStream);
				}
				catch
				{
					throw new PrestaShopReponseNonAttendue("Le serveur a répondu de manière inattendue", _WebClient, inputStream);
				}
			}
			if (reader.LocalName.ToLower() != "prestashop")
				throw new PrestaShopReponseNonAttendue("Réponse prestashop erronée : noeud 'prestashop' attendu, non trouvé", _WebClient, inputStream);
			if (!SkipToNextXmlElement(reader))
				throw new PrestaShopReponseNonAttendue("Réponse prestashop erronée : noeud de réponse introuvable", _WebClient, inputStream);
		}

		/// <summary>
		/// Returns a new array with the given filters plus filterName = 0, so the shop returns only
		/// rows not marked deleted.
		/// </summary>
		internal static IFilter[] GetFiltersDeleted(IFilter[] filters = null, string filterName = "deleted")
		{
			List<IFilter> allFilters = new List<IFilter>();
			if (filters != null)
				allFilters.AddRange(filters);

			allFilters.Add(new FilterRange(filterName, "0"));

			return allFilters.ToArray();
		}

		/// <summary>
		/// The lower bound is the later of "now minus maxDaysLength days" and "last import plus one
		/// second". For example, a last import 10 days ago gives that moment plus one second. A
		/// last import 400 days ago, with the default 360, gives 360 days ago. An empty or
		/// unparsable mark also gives 360 days ago.
		/// </summary>
		internal static IFilter[] GetFiltersDateUpdate(string lastImport, string filterName = "date_upd", int maxDaysLength = 360)
		{
			DateTime naturalMinValue;
			DateTime now = DateTime.UtcNow;
			naturalMinValue = now.AddDays(maxDaysLength * -1);
			DateTime lastValue;
			if (lastImport != null && lastImport != "" && DateTime.TryParse(lastImport, out lastValue))
			{
				lastValue = lastValue.AddSeconds(1); // Le système fournit un "JUSQU'A" on va commencer à l'instant d'après
				if (lastValue > naturalMinValue)
					naturalMinValue = lastValue;
			}

			return new IFilter[] { new DateFilterRange(filterName, naturalMinValue) };
		}
		

		/// <summary>
		/// Sums the quantities of shop orders that are valid but not yet imported as local sales,
		/// per product and combination. SyncStocks subtracts these from local stock. Returns an
		/// empty set while the slot 8 mark is empty.
		/// </summary>
		public PrestaShopReservedStock GetReservedStock()
		{
			PrestaShopReservedStock reservedStock = new PrestaShopReservedStock();
			
			// On first use GetLastSalesImport fills slot 8 from the newest shop order's update
			// date and returns it.
			string lastImport = GetLastSalesImport(_GLOBAL_VAR_RESERVED_STOCK_START);
			if (lastImport == null || lastImport == "")
				return reservedStock;

			// Orders are looked at no further back than one month, or from the last import date
			// when that is later.
			DateTime minimumDate = DateTime.UtcNow.AddMonths(-1);

			DateTime lastImportDate = DateTime.UtcNow;
			DateTime.TryParse(lastImport, out lastImportDate);
			if (lastImportDate > minimumDate)
				minimumDate = lastImportDate;
			
			// Recherche des commandes déjà importées
			string importedCommandName = String.Format("Commande PrestaShop {0} n°", Configuration.CodedNoSite).ToLower();
			// Every imported sale line is labelled "Commande PrestaShop {site} n°{id}". The prefix
			// length lets the matcher cut the label down to the order number.
			int startWithLen = importedCommandName.Length;
			Regex reg = new Regex("^([0-9]+)");
			HashSet<string> alreadyImportedSales = new HashSet<string>();
			// Scans sale lines dated from one day before the last import, in local time, whose
			// label starts with the prefix, case-insensitively.
			_Ctx.SQLReader(String.Format("SELECT l.libelle FROM ligvte AS l LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) WHERE e.date_vte >= '{0}' AND l.libelle <> '' AND l.libelle ILIKE '{1}%'", StringSQL.FormatSQLDate(lastImportDate.ToLocalTime().AddDays(-1)), FormatString.SqlEscape(importedCommandName)), delegate (SQLReaderResult result)
			{
				
				// ILIKE ensures the label starts with the prefix, so cutting startWithLen
				// characters leaves the order number and any suffix. The regex keeps only the
				// leading digits: a label ending "n°123 - x" yields 123.
				Match m = reg.Match(result.DataReader.GetString(0).Substring(startWithLen));
				if (m != null && m.Success)
					alreadyImportedSales.Add(m.Value);
			});

			// Extrapolation des commandes en cours
			
			IFilter[] filters = new IFilter[] { new FilterRange("valid", "1"), new DateFilterRange("date_add", minimumDate) };
			Queue<string> toReserve = new Queue<string>();
			// Queues the ID of every valid order added since minimumDate that has no matching sale
			// line.
			ReadValues("orders", "order", new string[] { "id" }, delegate (Dictionary<string, string> data)
			{	
				string idOrder = data["id"];
				if (!alreadyImportedSales.Contains(idOrder))
					toReserve.Enqueue(idOrder);
			}, null, filters);

			PrestaShop.Objects.Order order = new PrestaShop.Objects.Order(this);
			while (toReserve.Count > 0)
			{
				var ids = new List<string>();
				// Loads orders 50 IDs per request and adds each detail row's quantity to the
				// reserved stock.
				while (toReserve.Count > 0 && ids.Count < 50)
					ids.Add(toReserve.Dequeue());
				if (ids.Count > 0)
				{
					order.ForEach(delegate ()
					{
						foreach (var row in order.OrderDetails.OrderRows)
							reservedStock.Add(row.ProductId, row.CombinaisonId, row.Qty);
					}, new FilterValues("id", ids));
				}
			}

			return reservedStock;
		}

		/// <summary>
		/// Tries the invariant culture first, so "12.500000" parses as 12.5 whatever the machine's
		/// locale. Otherwise it falls back to Convert.ToDecimal with the current culture, which
		/// throws on text it cannot parse.
		/// </summary>
		private decimal ConvertToDecimal(string value)
		{
			decimal result;
			if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
				return result;
			return Convert.ToDecimal(value);
		}

		/// <summary>
		/// Stock and price sync for shops before 1.5. Matching tries combinations first, then
		/// products without a default combination, and a code is removed from its dictionary once
		/// matched, so the first hit wins. Stock changes are sent as relative movements. Parent
		/// products may then be switched on or off from their summed quantities.
		/// </summary>
		private void _SyncStocksV4(StockSyncWorkDataSet ds, PrestaShopReservedStock reservedStock, Dictionary<string, StockInfoToDo> stocksByEAN, Dictionary<string, StockInfoToDo> stocksByGENCODE)
		{
			Dictionary<string, StockInfoToDo> psWorkOnCombinations = new Dictionary<string, StockInfoToDo>();
			Dictionary<string, StockInfoToDo> psWorkOnProducts = new Dictionary<string, StockInfoToDo>();
			Dictionary<string, bool> psProductActivated = new Dictionary<string, bool>();
			// EAN codes are looked up in the combinations' supplier_reference. The dictionary
			// holds every code of the current SQL window, while the filter sends only this batch's
			// codes.
			if (ds.todoEAN.Count > 0)
			{
				ReadValues("combinations", "combination", new string[] { "supplier_reference", "quantity", "id", "id_product", "wholesale_price", "price" }, (data) =>
				{
					var ean = data["supplier_reference"];
					if (stocksByEAN.ContainsKey(ean))
					{
						StockInfoToDo info = stocksByEAN[ean];
						info.PS_CombinationID = data["id"];
						info.PS_ProductID = data["id_product"];
						info.PS_Stock = Convert.ToInt32(data["quantity"]);
						info.PS_PVHT = ConvertToDecimal(data["price"]);
						info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
						stocksByEAN.Remove(ean);

						if (!psWorkOnCombinations.ContainsKey(info.PS_CombinationID))
							psWorkOnCombinations.Add(info.PS_CombinationID, info);
					}
				}, null, new IFilter[] { new FilterValues("supplier_reference", ds.todoEAN) });
			}
			if (ds.todoEAN.Count > 0)
			{
				ReadValues("products", "product", new string[] { "supplier_reference", "quantity", "id", "wholesale_price", "price", "id_default_combination", "active" }, (data) =>
				{
					// A product with a default combination has its stock on the combinations, so
					// it is never matched directly.
					var default_combination = data["id_default_combination"];
					if (default_combination == null || default_combination == "")
					{
						var ean = data["supplier_reference"];
						if (stocksByEAN.ContainsKey(ean))
						{
							StockInfoToDo info = stocksByEAN[ean];
							info.PS_ProductID = data["id"];
							info.PS_Stock = Convert.ToInt32(data["quantity"]);
							info.PS_PVHT = ConvertToDecimal(data["price"]);
							info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
							psProductActivated[info.PS_ProductID] = Convert.ToInt32(data["active"]) != 0;
							stocksByEAN.Remove(ean);

							if (!psWorkOnProducts.ContainsKey(info.PS_ProductID))
								psWorkOnProducts.Add(info.PS_ProductID, info);
						}
					}
				}, null, new IFilter[] { new FilterValues("supplier_reference", ds.todoEAN) });
			}
			// GENCODE codes are matched on ean13 the same way, unless DontUseGENCODEToSync is set.
			if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontUseGENCODEToSync) == 0)
			{
				if (ds.todoGENCODE.Count > 0)
				{
					ReadValues("combinations", "combination", new string[] { "ean13", "quantity", "id", "id_product", "wholesale_price", "price" }, (data) =>
					{
						var ean = data["ean13"];
						if (stocksByGENCODE.ContainsKey(ean))
						{
							StockInfoToDo info = stocksByGENCODE[ean];
							info.PS_CombinationID = data["id"];
							info.PS_ProductID = data["id_product"];
							info.PS_Stock = Convert.ToInt32(data["quantity"]);
							info.PS_PVHT = ConvertToDecimal(data["price"]);
							info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
							stocksByGENCODE.Remove(ean);

							if (!psWorkOnCombinations.ContainsKey(info.PS_CombinationID))
								psWorkOnCombinations.Add(info.PS_CombinationID, info);
						}
					}, null, new IFilter[] { new FilterValues("ean13", ds.todoGENCODE) });
				}
				if (ds.todoGENCODE.Count > 0)
				{
					// N'a pas trouvé de déclinaison avec le code EAN13, on essaye et met à jour le produit s'il n'a pas de déclinaisons.
					ReadValues("products", "product", new string[] { "ean13", "quantity", "id", "wholesale_price", "price", "id_default_combination", "active" }, (data) =>
					{
						var default_combination = data["id_default_combination"];
						if (default_combination == null || default_combination == "")
						{
							var ean = data["ean13"];
							if (stocksByGENCODE.ContainsKey(ean))
							{
								StockInfoToDo info = stocksByGENCODE[ean];
								info.PS_ProductID = data["id"];
								info.PS_Stock = Convert.ToInt32(data["quantity"]);
								info.PS_PVHT = ConvertToDecimal(data["price"]);
								info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
								psProductActivated[info.PS_ProductID] = Convert.ToInt32(data["active"]) != 0;
								stocksByGENCODE.Remove(ean);

								if (!psWorkOnProducts.ContainsKey(info.PS_ProductID))
									psWorkOnProducts.Add(info.PS_ProductID, info);
							}
						}
					}, null, new IFilter[] { new FilterValues("ean13", ds.todoGENCODE) });
				}
			}
			// Product-level items are processed before combination-level ones.
			List<StockInfoToDo> stockSynchroToDo = new List<PrestaShopWebService.StockInfoToDo>();
			Dictionary<string, int> productStockActivationCheckList = new Dictionary<string, int>();
			stockSynchroToDo.AddRange(psWorkOnProducts.Values);
			stockSynchroToDo.AddRange(psWorkOnCombinations.Values);
			
			//No parent product disabling if combination without stock
			if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0 && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0 && psWorkOnCombinations.Count > 0)
			{
				// With DoNotDisableCombinationlessProducts set and stock sync on, the current
				// active flag of each parent product is fetched, so the activation checks below
				// can compare against it.
				HashSet<string> psProductsIDToCheck = new HashSet<string>();
				foreach (var info in psWorkOnCombinations.Values)
					psProductsIDToCheck.Add(info.PS_ProductID);
				ReadValues("products", "product", new string[] { "id", "active" }, (data) =>
				{
					psProductActivated[data["id"]] = Convert.ToInt32(data["active"]) != 0;
				}, null, new IFilter[] { new FilterValues("id", psProductsIDToCheck) });
			}

			if (stockSynchroToDo.Count > 0)
			{
				foreach (StockInfoToDo info in stockSynchroToDo)
				{
					if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0)
					{
						// P_Stock is reduced in place, so an item must be processed only once. For
						// example, local 10, reserved 3 and shop 5 give a movement of +2.
						if (reservedStock != null)
						{
							// Réduit de la quantité en cours d'expédition
							info.P_Stock -= reservedStock.GetReservedStocksFor(info.PS_ProductID, info.PS_CombinationID);
						}

						if (info.P_Stock != info.PS_Stock)
						{
							var movt = new StockMovement(this);
							if (info.PS_CombinationID != null)
								movt.CombinationID.Value = info.PS_CombinationID;
							movt.ProductID.Value = info.PS_ProductID;
							movt.MvtReasonID.Value = Configuration._SpecificConfig.StockMvtReason;
							// The movement carries the difference, so the shop ends at the local
							// figure. A negative difference removes stock.
							movt.Quantity.Value = info.P_Stock - info.PS_Stock;
							movt.Store();
						}
					}

					if (info.PS_CombinationID != null)
					{
						// The purchase price is sent only with SendUpdatedPrices and when it
						// differs. The sale price is sent unless DontManagePrice is set, comparing
						// tax-excluded values.
						bool mustProceedToCombination = (this.Configuration._SpecificConfig.Options & PSSOptions.SendUpdatedPrices) > 0 && info.P_PA != info.PS_PA;
						bool mustProceedToPrice = (info.PS_PVHT != info.P_PVHT) && (Configuration._SpecificConfig.Options & PSSOptions.DontManagePrice) == 0;
						if (mustProceedToCombination || mustProceedToPrice)
						{
							var combi = new Combination(this);
							if (combi.Load(info.PS_CombinationID))
							{
								if (mustProceedToCombination)
									combi.PAHT.Value = info.P_PA;
								if (mustProceedToPrice)
									combi.PVHT.Value = info.P_PVHT;
								combi.Store();
							}
						}
						// Vérifie qu'il faudra désactiver/réactiver le produit parent
						if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0
							&& (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0
							&& psProductActivated.ContainsKey(info.PS_ProductID)
							&& (info.P_Stock != info.PS_Stock || (info.P_Stock > 0 && !psProductActivated[info.PS_ProductID]) || (info.P_Stock <= 0 && psProductActivated[info.PS_ProductID]))
							&& !productStockActivationCheckList.ContainsKey(info.PS_ProductID))
						{
							// Each parent product is queued once, with a running total of 0, when
							// its combination's stock changed or its active flag disagrees with
							// the local stock.
							productStockActivationCheckList.Add(info.PS_ProductID, 0);
						}
					}
					else
					{
						bool needActivation = false;
						// Without combinations, a product is switched on when local stock is
						// positive and off when it is zero or negative. This happens only under
						// the same option and only if its flag was read.
						if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0 && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0 && psProductActivated.ContainsKey(info.PS_ProductID))
						{
							if ((info.P_Stock > 0 && !psProductActivated[info.PS_ProductID]) || (info.P_Stock <= 0 && psProductActivated[info.PS_ProductID]))
								needActivation = true;
						}
						bool mustProceedToCombination = (this.Configuration._SpecificConfig.Options & PSSOptions.SendUpdatedPrices) > 0 && info.P_PA != info.PS_PA;
						// For plain products this compares the shop's price with the local
						// tax-included price, while the value written is the tax-excluded one.
						bool mustProceedToPrice = (info.PS_PVHT != info.P_PVTTC) && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0;
						if (needActivation || mustProceedToCombination || mustProceedToPrice)
						{
							var prod = new Product(this);
							if (prod.Load(info.PS_ProductID))
							{
								if (needActivation)
									prod.Active.Value = info.P_Stock > 0;
								if (mustProceedToCombination)
									prod.PAHT.Value = info.P_PA;
								if (mustProceedToPrice)
									prod.BasePrice.Value = info.P_PVHT;
								prod.Store();	
							}
						}
					}
				}
				// Adds the product's own quantity and every combination's quantity into the
				// running total. The active flag is then set to whether that total is above zero,
				// whenever it disagrees with the current flag.
				if (productStockActivationCheckList != null && productStockActivationCheckList.Count > 0)
				{
					ReadValues("products", "product", new string[] { "id", "quantity" }, (data) =>
					{
						var id_product = data["id"];
						if (productStockActivationCheckList.ContainsKey(id_product))
						{
							productStockActivationCheckList[id_product] += Convert.ToInt32(data["quantity"]);
						}
					}, null, new IFilter[] { new FilterValues("id", productStockActivationCheckList.Keys) });
					ReadValues("combinations", "combination", new string[] { "id_product", "quantity" }, (data) =>
					{
						var id_product = data["id_product"];
						if (productStockActivationCheckList.ContainsKey(id_product))
						{
							productStockActivationCheckList[id_product] += Convert.ToInt32(data["quantity"]);
						}
					}, null, new IFilter[] { new FilterValues("id_product", productStockActivationCheckList.Keys) });

					foreach (KeyValuePair<string, int> item in productStockActivationCheckList)
					{
						if (psProductActivated.ContainsKey(item.Key))
						{
							if ((psProductActivated[item.Key] && item.Value <= 0) || (!psProductActivated[item.Key] && item.Value > 0))
							{
								var prod = new Product(this);
								if (prod.Load(item.Key))
								{
									prod.Active.Value = item.Value > 0;
									prod.Store();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stock and price sync for shops from 1.5. EAN codes are resolved through
		/// product_suppliers for the two configured supplier IDs, and current quantities come from
		/// stock_availables for the configured shop. The absolute local quantity is written rather
		/// than a movement. Price and activation handling mirror _SyncStocksV4.
		/// </summary>
		private void _SyncStocksV5(StockSyncWorkDataSet ds, PrestaShopReservedStock reservedStock, Dictionary<string, StockInfoToDo> stocksByEAN, Dictionary<string, StockInfoToDo> stocksByGENCODE)
		{
			Dictionary<string, StockInfoToDo> psWorkOnCombinations = new Dictionary<string, StockInfoToDo>();
			Dictionary<string, StockInfoToDo> psWorkOnProducts = new Dictionary<string, StockInfoToDo>();
			Dictionary<string, bool> psProductActivated = new Dictionary<string, bool>();
			if (ds.todoEAN.Count > 0)
			{
				// An id_product_attribute of "0" or empty marks a product-level supplier entry.
				// Anything else names a combination.
				ReadValues("product_suppliers", "product_supplier", new string[] { "product_supplier_reference", "id_product", "id_product_attribute" }, (data) =>
				{
					var ean = data["product_supplier_reference"];
					if (stocksByEAN.ContainsKey(ean))
					{
						StockInfoToDo info = stocksByEAN[ean];
						string psci = data["id_product_attribute"];
						if (psci != "" && psci != null && psci != "0")
							info.PS_CombinationID = psci;
						info.PS_ProductID = data["id_product"];
						if (info.PS_CombinationID == null)
						{
							if (!psWorkOnProducts.ContainsKey(info.PS_ProductID))
								psWorkOnProducts.Add(info.PS_ProductID, info);
						}
						else if (!psWorkOnCombinations.ContainsKey(info.PS_CombinationID))
							psWorkOnCombinations.Add(info.PS_CombinationID, info);
					}
				}, null, new IFilter[] { new FilterValues("id_supplier", new string[] { Configuration.PrestaShopSupplierID, Configuration.PrestaShopRecuperationSupplierID }), new FilterValues("product_supplier_reference", ds.todoEAN) });

				// Fills the shop's price and purchase price for the matched combinations, then for
				// the matched products.
				if (psWorkOnCombinations.Count > 0)
				{
					ReadValues("combinations", "combination", new string[] { "id", "quantity", "wholesale_price", "price" }, (data) =>
					{
						var id = data["id"];
						if (psWorkOnCombinations.ContainsKey(id))
						{
							StockInfoToDo info = psWorkOnCombinations[id];
							info.PS_Stock = Convert.ToInt32(data["quantity"]);
							info.PS_PVHT = ConvertToDecimal(data["price"]);
							info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
						}
					}, null, new IFilter[] { new FilterValues("id", psWorkOnCombinations.Keys) });
				}
				if (psWorkOnProducts.Count > 0)
				{
					ReadValues("products", "product", new string[] { "id", "quantity", "wholesale_price", "price", "id_default_combination", "active" }, (data) =>
					{
						var id = data["id"];
						if (psWorkOnProducts.ContainsKey(id))
						{
							// Pas de déclinaison trouvée pour ce code, on met à jour le produit s'il n'en a aucune.
							var default_combination = data["id_default_combination"];
							// A product that turns out to have a default combination is dropped
							// from the product-level work, since its stock sits on combinations.
							if (default_combination == null || default_combination == "")
							{
								StockInfoToDo info = psWorkOnProducts[id];
								info.PS_Stock = Convert.ToInt32(data["quantity"]);
								info.PS_PVHT = ConvertToDecimal(data["price"]);
								info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
								psProductActivated[info.PS_ProductID] = Convert.ToInt32(data["active"]) != 0;
							}
							else
								psWorkOnProducts.Remove(id);
						}
					}, null, new IFilter[] { new FilterValues("id", psWorkOnProducts.Keys) });
				}
			}
			// This GENCODE matching is the same as in _SyncStocksV4, through combination and
			// product ean13.
			if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontUseGENCODEToSync) == 0)
			{
				if (ds.todoGENCODE.Count > 0)
				{
					ReadValues("combinations", "combination", new string[] { "ean13", "quantity", "id", "id_product", "wholesale_price", "price" }, (data) =>
					{
						var ean = data["ean13"];
						if (stocksByGENCODE.ContainsKey(ean))
						{
							StockInfoToDo info = stocksByGENCODE[ean];
							info.PS_CombinationID = data["id"];
							info.PS_ProductID = data["id_product"];
							info.PS_Stock = Convert.ToInt32(data["quantity"]);
							info.PS_PVHT = ConvertToDecimal(data["price"]);
							info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
							stocksByGENCODE.Remove(ean);

							if (!psWorkOnCombinations.ContainsKey(info.PS_CombinationID))
								psWorkOnCombinations.Add(info.PS_CombinationID, info);
						}
					}, null, new IFilter[] { new FilterValues("ean13", ds.todoGENCODE) });
				}
				if (ds.todoGENCODE.Count > 0)
				{
					// N'a pas trouvé de déclinaison avec le code EAN13, on essaye et met à jour le produit s'il n'a pas de déclinaisons.
					ReadValues("products", "product", new string[] { "ean13", "quantity", "id", "wholesale_price", "price", "id_default_combination", "active" }, (data) =>
					{
						var default_combination = data["id_default_combination"];
						if (default_combination == null || default_combination == "")
						{
							var ean = data["ean13"];
							if (stocksByGENCODE.ContainsKey(ean))
							{
								StockInfoToDo info = stocksByGENCODE[ean];
								info.PS_ProductID = data["id"];
								info.PS_Stock = Convert.ToInt32(data["quantity"]);
								info.PS_PVHT = ConvertToDecimal(data["price"]);
								info.PS_PA = ConvertToDecimal(data["wholesale_price"]);
								psProductActivated[info.PS_ProductID] = Convert.ToInt32(data["active"]) != 0;
								stocksByGENCODE.Remove(ean);

								if (!psWorkOnProducts.ContainsKey(info.PS_ProductID))
								{
									psWorkOnProducts.Add(info.PS_ProductID, info);
								}
							}
						}
					}, null, new IFilter[] { new FilterValues("ean13", ds.todoGENCODE) });
				}
			}
			List<StockInfoToDo> stockSynchroToDo = new List<PrestaShopWebService.StockInfoToDo>();
			Dictionary<string, int> productStockActivationCheckList = new Dictionary<string, int>();
			stockSynchroToDo.AddRange(psWorkOnProducts.Values);
			stockSynchroToDo.AddRange(psWorkOnCombinations.Values);

			//No parent product disabling if combination without stock
			if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0 && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0 && psWorkOnCombinations.Count > 0)
			{
				HashSet<string> psProductsIDToCheck = new HashSet<string>();
				foreach (var info in psWorkOnCombinations.Values)
					psProductsIDToCheck.Add(info.PS_ProductID);
				ReadValues("products", "product", new string[] { "id", "active" }, (data) =>
				{
					psProductActivated[data["id"]] = Convert.ToInt32(data["active"]) != 0;
				}, null, new IFilter[] { new FilterValues("id", psProductsIDToCheck) });
			}

			if (stockSynchroToDo.Count > 0)
			{
				// Collects every product ID so one stock_availables request covers this whole
				// batch.
				HashSet<string> allIDS = new HashSet<string>();
				foreach (StockInfoToDo info in stockSynchroToDo)
				{
					allIDS.Add(info.PS_ProductID);
				}

				if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0)
				{
					// Overwrites PS_Stock with the shop-specific quantity. Rows with a non-zero
					// id_product_attribute update combination items; the rest update product
					// items.
					ReadValues("stock_availables", "stock_available", new string[] { "id_product", "id_product_attribute", "quantity" }, (data) =>
					{
						StockInfoToDo info = null;
						string id_product_attribute = data["id_product_attribute"];
						if (id_product_attribute != null && id_product_attribute != "" && id_product_attribute != "0")
						{
							if (psWorkOnCombinations.ContainsKey(id_product_attribute))
								info = psWorkOnCombinations[id_product_attribute];
						}
						else
						{
							string id_product = data["id_product"];
							if (id_product != null && psWorkOnProducts.ContainsKey(id_product))
								info = psWorkOnProducts[id_product];
						}
						if (info != null)
							info.PS_Stock = Convert.ToInt32(data["quantity"]);
					}, null, new IFilter[] { new FilterRange("id_shop", Configuration._SpecificConfig.ShopID), new FilterValues("id_product", allIDS) });
				}

				foreach (StockInfoToDo info in stockSynchroToDo)
				{
					if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0)
					{
						if (reservedStock != null)
						{
							// Réduit de la quantité en cours d'expédition
							info.P_Stock -= reservedStock.GetReservedStocksFor(info.PS_ProductID, info.PS_CombinationID);
						}

						if (info.P_Stock != info.PS_Stock)
						{
							// Narrows the update to the shop, the product and, when present, the
							// combination. Every stock_available row that matches is set.
							IFilter[] filters = null;
							if (info.PS_CombinationID != null)
								filters = new IFilter[] { new FilterRange("id_shop", Configuration._SpecificConfig.ShopID), new FilterRange("id_product", info.PS_ProductID), new FilterRange("id_product_attribute", info.PS_CombinationID) };
							else
								filters = new IFilter[] { new FilterRange("id_shop", Configuration._SpecificConfig.ShopID), new FilterRange("id_product", info.PS_ProductID) };

							var movt = new StockAvailable(this);
							movt.ForEach(delegate ()
							{
								// Sets the absolute local figure, after reservations are
								// subtracted, rather than a difference.
								movt.Quantity.Value = info.P_Stock;
								movt.Store();
							}, filters);
							
						}
					}

					if (info.PS_CombinationID != null)
					{
						bool mustProceedToCombination = (Configuration._SpecificConfig.Options & PSSOptions.SendUpdatedPrices) > 0 && info.P_PA != info.PS_PA;
						bool mustProceedToPrice = (info.PS_PVHT != info.P_PVHT) && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0;
						if (mustProceedToCombination || mustProceedToPrice)
						{
							var combi = new Combination(this);
							if (combi.Load(info.PS_CombinationID))
							{
								// A loaded combination with a zero product ID stops the sync with
								// PrestaShopProductIDBug rather than storing it.
								if (combi.ProductID.IsZero)
									throw new PrestaShopProductIDBug(info.PS_CombinationID);
								if (mustProceedToCombination)
									combi.PAHT.Value = info.P_PA;
								if (mustProceedToPrice)
									combi.PVHT.Value = info.P_PVHT;
								combi.Store();
							}
						}
						// Vérifie qu'il faudra désactiver/réactiver le produit parent
						if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0
							&& (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0
							&& psProductActivated.ContainsKey(info.PS_ProductID)
							&& (info.P_Stock != info.PS_Stock || (info.P_Stock > 0 && !psProductActivated[info.PS_ProductID]) || (info.P_Stock <= 0 && psProductActivated[info.PS_ProductID]))
							&& !productStockActivationCheckList.ContainsKey(info.PS_ProductID))
						{
							productStockActivationCheckList.Add(info.PS_ProductID, 0);
						}
					}
					else
					{
						bool needActivation = false;
						if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotDisableCombinationlessProducts) > 0 && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0 && psProductActivated.ContainsKey(info.PS_ProductID))
						{
							if ((info.P_Stock > 0 && !psProductActivated[info.PS_ProductID]) || (info.P_Stock <= 0 && psProductActivated[info.PS_ProductID]))
								needActivation = true;
						}
						bool mustProceedToCombination = (Configuration._SpecificConfig.Options & PSSOptions.SendUpdatedPrices) > 0 && info.P_PA != info.PS_PA;
						// When the shop version compares greater than Version16, the shop price is
						// compared with the local tax-excluded price. Otherwise it is compared
						// with the tax-included one.
						bool mustProceedToPrice = (_Version > Version16 ? (info.PS_PVHT != info.P_PVHT) : (info.PS_PVHT != info.P_PVTTC)) && (Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0;
						if (needActivation || mustProceedToCombination || mustProceedToPrice)
						{
							var prod = new Product(this);
							if (prod.Load(info.PS_ProductID))
							{
								if (needActivation)
									prod.Active.Value = info.P_Stock > 0;
								if (mustProceedToCombination)
									prod.PAHT.Value = info.P_PA;
								if (mustProceedToPrice)
									prod.BasePrice.Value = info.P_PVHT;
								prod.Store();
							}
						}
					}
				}
				if (productStockActivationCheckList != null && productStockActivationCheckList.Count > 0)
				{
					// Only combination rows (non-zero id_product_attribute) are summed here. The
					// parent's own quantity is left out, unlike _SyncStocksV4.
					ReadValues("stock_availables", "stock_available", new string[] { "id_product", "id_product_attribute", "quantity" }, (data) =>
					{
						if (data["id_product_attribute"] != null && data["id_product_attribute"] != "" && data["id_product_attribute"] != "0")
						{
							var id_product = data["id_product"];
							if (productStockActivationCheckList.ContainsKey(id_product))
							{
								productStockActivationCheckList[id_product] += Convert.ToInt32(data["quantity"]);
							}
						}
					}, null, new IFilter[] { new FilterRange("id_shop", Configuration._SpecificConfig.ShopID), new FilterValues("id_product", productStockActivationCheckList.Keys) });

					foreach (KeyValuePair<string, int> item in productStockActivationCheckList)
					{
						if (psProductActivated.ContainsKey(item.Key))
						{
							if ((psProductActivated[item.Key] && item.Value <= 0) || (!psProductActivated[item.Key] && item.Value > 0))
							{
								var prod = new Product(this);
								if (prod.Load(item.Key))
								{
									prod.Active.Value = item.Value > 0;
									prod.Store();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the stock cursor, so the next SyncStocks starts again from its default start.
		/// </summary>
		public void MarkResyncAllStocks()
		{
			MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "stocks_syncinfo");
			mapCat.Set(_Ctx, 1, "");
			mapCat.Set(_Ctx, 2, "");
		}

		/// <summary>
		/// Walks local articles changed since the stored cursor, 10000 rows per query, and syncs
		/// them in batches of 100. The cursor is saved after each finished batch. The loop ends
		/// when a query returns no rows.
		/// </summary>
		public void SyncStocks()
		{
			object sync = _ObjsSync[0];
			// Waits at most one second for slot 0, which SyncPromos shares. Otherwise it logs a
			// warning and returns without doing anything.
			if (!Monitor.TryEnter(sync, 1000))
			{
				_Ctx.Logs.Warning("La synchronisation des stocks et des prix est annulée car une autre est déjà en cours");
				return;
			}

			try
			{
				using (_Ctx.Logs.Do("Synchronisation des stocks"))
				{
					// Picks the sync routine: 0 (_SyncStocksV4) below 1.5, 1 (_SyncStocksV5) from
					// 1.5.
					int versionProgramme = 0;
					if (Version >= Version15)
						versionProgramme = 1;

					// Computed once per run and reused by every batch.
					PrestaShopReservedStock reservedStock = this.GetReservedStock();

					MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "stocks_syncinfo");
					int totalToDo = 0;
					int countDone = 0;

					bool somethingHasBeenDone = true;
					while (somethingHasBeenDone)
					{
						somethingHasBeenDone = false;

						// Cursor key 1 holds the last t_lastmodif and key 2 the last code. Empty
						// values start from "2000-01-01" and "0".
						string lastmodif = mapCat.Interne2Externe(_Ctx, 1);
						string lastcode = mapCat.Interne2Externe(_Ctx, 2);
						if (lastmodif == null || lastmodif == "")
							lastmodif = "2000-01-01";
						if (lastcode == null || lastcode == "")
							lastcode = "0";

						StockSyncWorkDataSet currentDS = null;
						List<StockSyncWorkDataSet> todoList = new List<StockSyncWorkDataSet>();

						Dictionary<string, StockInfoToDo> stocksByEAN = new Dictionary<string, StockInfoToDo>();
						Dictionary<string, StockInfoToDo> stocksByGENCODE = new Dictionary<string, StockInfoToDo>();

						StringBuilder sbwhere = new StringBuilder();

						// Keyset pagination takes rows modified after the cursor time, or at the
						// same time with a greater code. Quarantined, size-less and unpriced
						// articles are skipped; the price checked is the reference store's.
						sbwhere.AppendFormat(@"FROM article AS a 
										LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
										LEFT JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille)
										LEFT JOIN code AS cco ON (cco.no_code = cc.no_code)
										LEFT JOIN critmod AS c ON (c.no_critmod = cc.no_critmod)
										LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)
										WHERE
											a.quarantaine = 0 AND c.quarantaine = 0 AND m.quarantaine = 0 AND
											a.no_magasin IN ({2}) AND 
											lt.libelle <> '.' AND lt.libelle <> '' AND
											(SELECT pva FROM article WHERE no_magasin = {3} AND no_critmod = a.no_critmod AND no_libtaille = a.no_libtaille) IS NOT NULL AND 
											(a.t_lastmodif > '{0}' OR (a.t_lastmodif = '{0}' AND TRIM(cco.code::VARCHAR) > '{1}'))
										", FormatString.SqlEscape(lastmodif), FormatString.SqlEscape(lastcode), StringSQL.GenerationIN(Configuration.NosMagasinStock), Configuration.NoMagasinRef);
						if ((this.Configuration._SpecificConfig.Options & PSSOptions.DoNotSyncGenCodeWithReferenceColumnUsedAsSwitch) > 0)
							sbwhere.Append(" AND cco.type = 0");

						int workSize = 0;
						// Stock is summed over all stock stores, while purchase price, sale price
						// and tax rate come from the reference store and its country. The ORDER BY
						// matches the cursor comparison.
						_Ctx.SQLReader(
							String.Format(@"SELECT cco.type, TRIM(cco.code::VARCHAR),
													a.t_lastmodif::VARCHAR,
													(SELECT SUM(stock-qrev) FROM article LEFT JOIN libtaille AS lt USING(no_libtaille) WHERE no_critmod = a.no_critmod AND article.no_libtaille = a.no_libtaille AND lt.libelle <> '.' AND lt.libelle <> '' AND  article.quarantaine = 0 AND no_magasin IN ({2})),
													(SELECT pa FROM article WHERE no_magasin = {4} AND no_critmod = a.no_critmod AND no_libtaille = a.no_libtaille),
													(SELECT pva FROM article WHERE no_magasin = {4} AND no_critmod = a.no_critmod AND no_libtaille = a.no_libtaille),
													(SELECT tt.taux FROM tauxtaxe AS tt LEFT JOIN taxe AS t ON (t.no_taxe = tt.no_taxe AND t.ordre = 1 AND t.quarantaine = 0) WHERE NOW() >= tt.date_debut AND NOW() < tt.date_fin AND t.no_pays = {3} AND t.no_groupe_taxe = m.no_groupe_taxe)
												{0}
												ORDER BY a.t_lastmodif ASC, TRIM(cco.code::VARCHAR) ASC
												LIMIT {1}", sbwhere.ToString(), SyncStocksPolarisWindowSize, StringSQL.GenerationIN(Configuration.NosMagasinStock), Configuration.NoPaysMagRef, Configuration.NoMagasinRef), delegate (SQLReaderResult result)
												{
													string code = result.DataReader.GetString(1);
													if (code != null)
														code = code.Trim();
													// Starts a new batch every 100 rows. Each batch's
													// last t_lastmodif and code become the cursor once
													// it is done.
													if (currentDS == null || currentDS.WorkSize >= SyncStocksPrestaShopWindowSize)
													{
														currentDS = new StockSyncWorkDataSet();
														todoList.Add(currentDS);
													}

													currentDS.t_lastmodif = result.DataReader.GetString(2);
													currentDS.last_code = code;

													decimal taxRate = result.DataReader.GetDecimal(6);

													StockInfoToDo info = new StockInfoToDo();
													info.P_Stock = result.DataReader.GetInt32(3);
													info.P_PA = result.DataReader.GetDecimal(4);
													info.P_PVTTC = result.DataReader.GetDecimal(5);
													// Converts the tax-included price to tax-excluded
													// with 4 decimals: 120 at rate 0.2 gives 100. A rate
													// of -1 gives 0.
													info.P_PVHT = taxRate != -1 ? Math.Round(info.P_PVTTC / (1m + taxRate), 4) : 0m;
													// Code type 0 goes to the EAN path, any other type
													// to the GENCODE path. The first info object for a
													// code is kept.
													if (result.DataReader.GetInt32(0) == 0) // EAN
													{
														currentDS.todoEAN.Add(code);
														if (!stocksByEAN.ContainsKey(code))
															stocksByEAN.Add(code, info);
													}
													else
													{
														currentDS.todoGENCODE.Add(code);
														if (!stocksByGENCODE.ContainsKey(code))
															stocksByGENCODE.Add(code, info);
													}
													somethingHasBeenDone = true;
													currentDS.WorkSize++;
													++workSize;
												});
						// The total for progress is recounted whenever the work seen so far would
						// exceed it, which includes the first pass, where it is 0.
						if (workSize + countDone > totalToDo)
						{
							totalToDo = 0;
							countDone = 0;
							_Ctx.SQLReader("SELECT COUNT(*) " + sbwhere.ToString(), delegate (SQLReaderResult result)
							{
								totalToDo = result.DataReader.GetInt32(0);
							});
						}

						foreach (StockSyncWorkDataSet ds in todoList)
						{
							_Ctx.ProgressTraitment.CancelCheck();
							if (ds.last_code != null)
							{
								// The percentage divides by 1 when the total is 0.
								_Ctx.Logs.DoStep("{0}/{1} ({2}%)", countDone, totalToDo, countDone * 100 / (totalToDo == 0 ? 1 : totalToDo));

								switch (versionProgramme)
								{
									case 0:
										_SyncStocksV4(ds, reservedStock, stocksByEAN, stocksByGENCODE);
										break;
									case 1:
										_SyncStocksV5(ds, reservedStock, stocksByEAN, stocksByGENCODE);
										break;
									default:
										throw new NotImplementedException("version programme à exécuter inconnue");
								}

								countDone += ds.WorkSize;
								// The cursor advances only after the batch is synced. An exception
								// stops the run with the cursor at the last finished batch.
								mapCat.Set(_Ctx, 1, ds.t_lastmodif);
								mapCat.Set(_Ctx, 2, ds.last_code);
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Reads a mark from a globalVar slot. When the slot is empty, it fetches the newest order
		/// by ID, finds the latest update date among orders updated since that order, and stores it
		/// in the slot.
		/// </summary>
		private string GetLastSalesImport(int dataIndex = _GLOBAL_VAR_IMPORT_ORDER)
		{
			string lastImport = __GetGlobalVar(dataIndex, "");
			if (lastImport == "" || lastImport == null)
			{
				string lastId = null;
				ReadValues("orders", "order", new string[] { "id" }, delegate (Dictionary<string, string> data)
				{
					lastId = data["id"];
				}, "&sort=[id_DESC]&limit=1");
				if (lastId != null && lastId != "")
				{
					var order = new PrestaShop.Objects.Order(this);
					if (order.Load(lastId))
					{
						lastImport = order.DateUpdate.StringValue;
						// Keeps the greatest update date, compared as a string, among orders
						// updated from that order's date onwards.
						order.ForEach(delegate
						{
							if (String.Compare(order.DateUpdate.StringValue, lastImport) > 0)
								lastImport = order.DateUpdate.StringValue;

						}, filters: GetFiltersDateUpdate(order.DateUpdate.StringValue));
						__GetGlobalVar().Set(_Ctx, dataIndex, lastImport);
					}
				}
			}
			return lastImport;
		}

		/// <summary>
		/// Imports shop customers updated since the slot 1 mark into local members through a SOAP
		/// member request. It links each shop ID to a member number in the "clients" mapping. It
		/// advances the mark after the loop.
		/// </summary>
		public void ImportCustomers()
		{
			lock (_ImportCustomerSyncObj)
			{
				string lastImport = __GetGlobalVar(_GLOBAL_VAR_IMPORT_CLIENT, "");

				// With no mark, the filter still reaches back only 360 days.
				IFilter[] filters = GetFiltersDateUpdate(lastImport);

				using (lastImport == null || lastImport == "" ? _Ctx.Logs.Do("Revue de tous les clients pour importation") : _Ctx.Logs.Do("Importation des clients depuis le {0}", lastImport))
				{
					bool canServerSupportBigSort = this.canServerSupportBigSort();
					string lastSavedImportDate = null;

					MegaMappageCategory mappageClient = Mappage.GetCategory(_Ctx, "clients");
					Customer client = new Customer(this);
					client.ForEach(delegate ()
					{
						_Ctx.Logs.DoStep(client.Email.Value);
						// The mark moves to the greatest SyncMark seen, even for customers that
						// are skipped below.
						if (String.Compare(client.SyncMark.Value, lastImport) > 0)
							lastImport = client.SyncMark.Value;

						string email = client.Email.Value.Trim().ToLower();
						// Only active customers with a non-empty email and last name are imported.
						if (client.Active.Value && email != "" && client.LastName.Value != "")
						{
							long existingNo = mappageClient.Externe2Interne(_Ctx, client.ID);
							if (existingNo == 0)
							{
								// Matches members by email. The delegate keeps the last row, so
								// with ascending order the highest member number wins.
								_Ctx.SQLReader(String.Format("SELECT no_membre FROM membre WHERE mail = '{0}' OR LOWER(TRIM(mail)) = '{0}' ORDER BY no_membre ASC", FormatString.SqlEscape(email)), delegate (SQLReaderResult result)
								{
									existingNo = result.DataReader.GetInt64(0);
								});
								if (existingNo != 0)
									mappageClient.Set(_Ctx, existingNo, client.ID);
							}
							else
							{
								// A mapping that points at a deleted member is removed, and the
								// customer is treated as new.
								bool exists = false;
								_Ctx.SQLReader(String.Format("SELECT no_membre FROM membre WHERE no_membre = '{0}'", existingNo), delegate (SQLReaderResult result)
								{
									exists = true;
								});
								if (!exists)
								{
									mappageClient.Delete(_Ctx, existingNo);
									existingNo = 0;
								}
							}

							if (existingNo != 0)
								_Ctx.Logs.Info(String.Format("Importation des mises à jour du client Prestashop #{0} - {1} (Client Polaris #{2})", client.ID, email, existingNo));
							else
								_Ctx.Logs.Info(String.Format("Importation du client Prestashop #{0} - {1}", client.ID, email));
							
							sydaZo.Importation.Requests.SOAPRequestMembre request = new sydaZo.Importation.Requests.SOAPRequestMembre();
							request.IsFromPush = true;
							request.IdSite = Configuration.NoSite.ToString();
							if (existingNo != 0)
								request.NoMembre = existingNo.ToString();
							request.Nom = client.LastName.Value;
							request.Prenom = client.FirstName.Value;
							request.Mail = email;
							request.OldMail = email;
							// Gender ID "2" maps to Mme/female. Every other value, including
							// empty, maps to M/male.
							if (client.GenderID.Value == "2")
							{
								request.Ident = "Mme";
								request.Sexe = Sexe.Femme;
							}
							else
							{
								request.Ident = "M";
								request.Sexe = Sexe.Homme;
							}
							request.Newsletter = client.Newsletter.Value;
							string reponse = request.Process(_Ctx, new StringBuilder());

							// For a new customer the response is parsed as the new member number
							// and mapped. Convert.ToInt64 throws if it is not a number.
							if (reponse != null && reponse != "" && existingNo == 0)
								mappageClient.Set(_Ctx, Convert.ToInt64(reponse), client.ID);

							if (lastSavedImportDate == null)
								lastSavedImportDate = lastImport;
							if (canServerSupportBigSort)
							{
								if (lastSavedImportDate != lastImport)
								{
									__GetGlobalVar().Set(_Ctx, _GLOBAL_VAR_IMPORT_CLIENT, lastImport);
									lastSavedImportDate = lastImport;
								}
							}
							else
								lastSavedImportDate = lastImport;
						}
					}, filters, canServerSupportBigSort ? "date_upd_ASC" : null);

					// Saved only when at least one customer was imported, so a run that finds
					// nothing keeps the old mark.
					if (lastSavedImportDate != null)
						__GetGlobalVar().Set(_Ctx, _GLOBAL_VAR_IMPORT_CLIENT, lastImport);
				}
			}
		}

		/// <summary>
		/// Rounds to 2 decimals with .NET's default banker's rounding, so 2.345 gives 2.34 and
		/// 2.355 gives 2.36.
		/// </summary>
		private decimal _Arrondi(decimal prix)
		{
			return Math.Round(prix, 2);
		}

		/// <summary>
		/// Turns null into an empty string and trims everything else, so the values are safe to
		/// pass to SqlEscape and to compare.
		/// </summary>
		internal string _AssureCleanRef(string value)
		{
			if (value == null)
				return "";
			return value.Trim();
		}

		/// <summary>
		/// With no code, the line is recorded under the miscellaneous article.
		/// </summary>
		private MetierDebit.DetVte CreateDetVte(MetierDebit debit, string code, int qte, decimal puttc)
		{
			if (code != null)
				return debit.AddDetail(_Ctx, code, TAction.Vente, qte, puttc);
			else
				return debit.AddDetail(_Ctx, Configuration.RFS_Divers.No, qte, puttc);
		}
		
		/// <summary>
		/// Turns one shop order into a local sale dated orderDate, with one line per order detail
		/// plus shipping, wrapping and balancing entries, then payments. It returns early when the
		/// order is already in the imported state, or when a sale line or tag for it exists. When
		/// an imported state is configured, the order is moved to it afterwards.
		/// </summary>
		private void ImportIntoVte(Objects.Order order, DateTime orderDate)
		{
			if (Configuration._SpecificConfig.ImportedOrderState != null && Configuration._SpecificConfig.ImportedOrderState != "" && Configuration._SpecificConfig.ImportedOrderState != "0")
			{
				if (order.CurrentState.Value.ToString() == Configuration._SpecificConfig.ImportedOrderState)
					return;
			}

			string commandName = String.Format("Commande PrestaShop {0} n°{1}", Configuration.CodedNoSite, order.ID);
			
			bool okToImport = true;

			// The label patterns accept the exact label or the label followed by a space, comma or
			// hyphen. So "n°12" never matches a sale labelled "n°123".
			_Ctx.SQLReader(String.Format(@"SELECT l.no_ligvte 
												FROM ligvte AS l LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) 
												WHERE e.date_vte >= '{1}' AND (
													l.libelle ILIKE '{0}' OR 
													l.libelle ILIKE '{0} %' OR 
													l.libelle ILIKE '{0},%' OR 
													l.libelle ILIKE '{0}-%')", FormatString.SqlEscape(commandName), StringSQL.FormatSQLDate(order.DateAdd.Value)), delegate (SQLReaderResult result)
			{
				okToImport = false;
			});
			
			if (!okToImport)
				return;
						
			// The tag is audited before the duplicate check, and any sale already holding the tag
			// stops the import.
			string tag = String.Format("prestashop:{0}/{1}", Configuration.CodedNoSite, order.ID);
			_Ctx.Logs.NF525.Audit140_ImportationDonnees(tag);
			if (MetierDebit.LoadTag(_Ctx, tag).Count > 0)
				return;

			
			_Ctx.Logs.Info(String.Format("Importation de la commande #{0} du {1} en date du {2}", order.ID, order.DateAdd.Value.ToShortDateString(), orderDate.ToShortDateString()));
			// Creates or reuses the sales day for orderDate at the reference store and till, and
			// saves it before the debit is created.
			MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(_Ctx, orderDate, Configuration.NoMagasinRef, (short)Configuration.CodeCaisse);
			journee.Sauvegarde(_Ctx, true);
			MetierDebit debit = journee.CreateDebit(_Ctx, Configuration.NoVendeur, false);
			debit.SetLigVteLibelle(commandName);
			debit.SetLigVteTag(tag);
			debit.SetVenteInternet(true);

			// Attaches the member's card. If no card came out of that, a card of the configured
			// type is created, dated orderDate, and attached again.
			long no_membre = Mappage.GetCategory(_Ctx, "clients").Externe2Interne(_Ctx, order.CustomerID.Value);
			if (no_membre != 0)
			{
				debit.AddCarte(_Ctx, no_membre: no_membre);
				if (!debit.IsCarte())
				{
					MetierCarteClient membre = new MetierCarteClient(null);
					membre.SetCarteClientDateEmit(orderDate);
					membre.SetCarteClientNoTypeCarte(_Ctx, Configuration.NoTypeCarte);
					membre.SetCarteClientNoMembre(no_membre);
					membre.Sauvegarde(_Ctx, false);
					debit.AddCarte(_Ctx, no_membre: no_membre);
				}
			}

			decimal totalTTC = 0;

			// Détail de la commande
			OrderDetail detail = new OrderDetail(this);
			// Each detail is resolved to a local code: first by supplier reference (type 0) or EAN
			// (type 1) in the local database, then by the shop's own EAN or reference, and
			// otherwise by the miscellaneous article.
			detail.ForEach(delegate ()
			{
				int eantype = -1;
				string code_found = null;
				_Ctx.SQLReader(String.Format(@"SELECT c.type, c.code, cc.no_critmod, cc.no_libtaille                                            
													FROM code AS c
													LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code)
													LEFT JOIN libtaille AS lt USING(no_libtaille)
													LEFT JOIN critmod AS cr ON (cr.no_critmod = cc.no_critmod)
													LEFT JOIN modele AS m ON (m.no_modele = cr.no_modele)
													WHERE ((c.type = 0 AND c.code = '{0}') OR (c.type = 1 AND c.code = '{1}')) AND cc.no_critmod IS NOT NULL AND cc.no_libtaille IS NOT NULL AND lt.libelle <> '.' AND lt.libelle <> ''", FormatString.SqlEscape(_AssureCleanRef(detail.ProductSupplierReference.Value)), FormatString.SqlEscape(_AssureCleanRef(detail.CodeEAN.Value)), Configuration.NoPaysMagRef), delegate (SQLReaderResult result)
				{
					// Once a type 0 row is found it is kept. For example, rows of type 1 then type
					// 0, or type 0 then type 1, both end on the type 0 code.
					if (eantype != 0)
					{
						eantype = result.DataReader.GetInt16(0);
						code_found = _AssureCleanRef(result.DataReader.GetString(1));
					}
				});
				/** On utilise les codes présents sur le site PrestaShop en priorité. */
				if (code_found == null)
				{
					code_found = detail.CodeEAN.Value;
					if (code_found == null || code_found.Trim() == "")
					{
						code_found = detail.ProductSupplierReference.Value;
					}
				}
				MetierDebit.DetVte det;
				/** Si on a toujours pas de code on passe pour du divers. */
				if (code_found == null || code_found.Trim() == "")
				{
					if (_Version < Version15)
					{
						// For example, price 10 at a 20% rate gives a unit price of 12. A 10%
						// reduction removes 1.2, so 2 units give a total of 2 × 10.80 = 21.60.
						decimal taux = 1m + detail.TauxTaxes.Value / 100m;
						decimal puttc = detail.ProductPrice.Value * taux;
						decimal reduc = 0m;
						if (detail.ReductionAmount.Value != 0m)
							reduc += detail.ReductionAmount.Value;
						if (detail.ReductionPercent.Value != 0m)
							reduc += puttc * detail.ReductionPercent.Value / 100m;

						det = debit.AddDetail(_Ctx, Configuration.RFS_Divers.No, detail.ProductQty.Value, _Arrondi(puttc));
						det.Taxe1 = taux;
						det.PVT = _Arrondi(detail.ProductQty.Value * Math.Round(puttc - reduc, 2));
					}
					else
					{
						// From 1.5, the rate comes from the first tax ID of the detail through
						// GetTauxTaxeWithID, and the line total is taken from the detail's
						// tax-included total.
						decimal taux = 1m;
						if (detail.Associations.TaxesID.Count > 0)
							taux = 1m + GetTauxTaxeWithID(detail.Associations.TaxesID[0]);

						det = debit.AddDetail(_Ctx, Configuration.RFS_Divers.No, detail.ProductQty.Value, _Arrondi(detail.ProductPrice.Value * taux));
						det.Taxe1 = taux;
						det.PVT = _Arrondi(detail.PVTTTC.Value);
					}
				}
				else
				{
					if (_Version < Version15)
					{
						decimal taux = 1m + detail.TauxTaxes.Value / 100m;
						decimal puttc = detail.ProductPrice.Value * taux;
						decimal reduc = 0m;
						if (detail.ReductionAmount.Value != 0m)
							reduc += detail.ReductionAmount.Value;
						if (detail.ReductionPercent.Value != 0m)
							reduc += puttc * detail.ReductionPercent.Value / 100m;

						det = debit.AddDetail(_Ctx, code_found, TAction.Vente, detail.ProductQty.Value, _Arrondi(puttc));
						det.Taxe1 = taux;
						det.PVT = _Arrondi(detail.ProductQty.Value * Math.Round(puttc - reduc, 2));
					}
					else
					{
						decimal taux = 1m;
						if (detail.Associations.TaxesID.Count > 0)
							taux = 1m + GetTauxTaxeWithID(detail.Associations.TaxesID[0]);

						det = debit.AddDetail(_Ctx, code_found, TAction.Vente, detail.ProductQty.Value, _Arrondi(detail.ProductPrice.Value * taux));
						det.Taxe1 = taux;
						det.PVT = _Arrondi(detail.PVTTTC.Value);
					}
				}
				// Collects the line totals for the comparison with payments.
				totalTTC += det.PVT;
			}, new WhereAssociator() { new FilterRange("id_order", order.ID) });

			// Frais de port
			if (order.TotalShipping.Value != 0m)
			{
				// Shipping and wrapping are each added as one line using the shipping tax rate.
				var det = debit.AddDetail(_Ctx, Configuration.RFS_FraisDePort.No, 1, order.TotalShipping.Value);
				det.Taxe1 = 1m + order.ShipTauxTaxe.Value / 100m;
				totalTTC += det.PVT;
			}

			// Emballage
			if (order.TotalWrapping.Value != 0m)
			{
				var det = debit.AddDetail(_Ctx, Configuration.RFS_Emballage.No, 1, order.TotalWrapping.Value);
				det.Taxe1 = 1m + order.ShipTauxTaxe.Value / 100m;
				totalTTC += det.PVT;
			}

			decimal total = 0;

			// Règlement
			DateTime payment = order.InvoiceDate.Value;
			// The paid amount is recorded under the payment mode mapped from the shop's payment
			// name. An unknown name logs a warning and uses the fallback mode.
			decimal paid = order.TotalPaid.Value;
			
			long no_modreg = Configuration.GetNoReglementFor(_Ctx, order.Payment.Value);
			if (no_modreg == 0)
			{
				_Ctx.Logs.Warning(String.Format("Règlement PrestaShop type '{0}' inconnu, utilisation du mode RG en substitut.", order.Payment.Value));
				no_modreg = Configuration.GetNoReglementFor(_Ctx, order.Payment.Value, true);
			}
			
			debit.AddModReg(no_modreg, paid, 0, 0);
			total += paid;

			// Discounts are recorded as a voucher payment, so they count towards the payments
			// total.
			if (order.TotalDiscounts.Value != 0)
			{
				debit.AddModReg(Configuration.GetNoReglementFor(_Ctx, "voucher", true), order.TotalDiscounts.Value, 0, 0);
				total += order.TotalDiscounts.Value;
			}

			totalTTC = _Arrondi(totalTTC);
			total = _Arrondi(total);

			// Balances the sale. With lines of 100 and payments of 95, a payment of 5 is added
			// under "remise_caisse". With lines of 95 and payments of 100, a miscellaneous line of
			// 5 is added.
			if (totalTTC != total)
			{
				if (total < totalTTC)
					debit.AddModReg(Configuration.GetNoReglementFor(_Ctx, "remise_caisse", true, true), totalTTC - total, 0, 0);
				else
					debit.AddDetail(_Ctx, Configuration.RFS_Divers.No, 1, total - totalTTC);
			}
			debit.Sauvegarde(_Ctx, false);

			// Marqué en commande importée ?
			if (Configuration._SpecificConfig.ImportedOrderState != null && Configuration._SpecificConfig.ImportedOrderState != "" && Configuration._SpecificConfig.ImportedOrderState != "0")
			{
				// Moves the shop order to the imported state, so the state check at the top skips
				// it next time.
				order.CurrentState.Value = Convert.ToInt32(Configuration._SpecificConfig.ImportedOrderState);
				order.Store();
			}
		}

		/// <summary>
		/// Imports customers first so orders can find their members. It then lists order history
		/// entries that reached the configured import state since the order mark, imports those
		/// orders 50 at a time, and saves the mark.
		/// </summary>
		public void ImportSales()
		{
			using (_Ctx.Logs.Do("Importation des ventes"))
			{
				// Takes slot 2 inside the log scope. If the lock is busy within one second, it
				// warns and returns.
				object sync = _ObjsSync[2];
				if (!Monitor.TryEnter(sync, 1000))
				{
					_Ctx.Logs.Warning("L'importation des ventes est annulée car une autre est déjà en cours");
					return;
				}
				try
				{
					ImportCustomers();

					string lastImport = GetLastSalesImport();
					bool canServerSupportBigSort = this.canServerSupportBigSort();

					Dictionary<string, DateTime> datesStates = new Dictionary<string, DateTime>();
					Queue<string> orderID_to_do = new Queue<string>();
					List<IFilter> filters = new List<IFilter>();
					// Looks back at most 93 days on the history's date_add, together with the
					// configured import state.
					filters.AddRange(GetFiltersDateUpdate(lastImport, "date_add", 93));
					filters.Add(new FilterRange("id_order_state", Configuration._SpecificConfig.ImportOrderState));

					string maxLookedDate = lastImport;

					_Ctx.Logs.DoStep("Interrogation travail à faire");
					ReadValues("order_histories", "order_history", new string[] { "id_order", "date_add" }, delegate (Dictionary<string, string> data)
					{
						DateTime dtadd = PrestaShopDateTime.ConvertFromPrestaShopFormat(data["date_add"]);
						// Entries with a year of 2000 or earlier are ignored. Only the first
						// history entry per order is kept, and its date becomes the sale date.
						if (dtadd.Year > 2000)
						{
							string orderID = data["id_order"];
							if (!datesStates.ContainsKey(orderID))
							{
								datesStates.Add(orderID, dtadd);
								orderID_to_do.Enqueue(orderID);
							}

							// The mark is the greatest raw date_add string seen, compared as text.
							if (data["date_add"].CompareTo(maxLookedDate) > 0)
								maxLookedDate = data["date_add"];
						}
					}, null, filters, canServerSupportBigSort ? "date_add_ASC" : null);

					// Importation des commandes
					int window = 50;
					while (orderID_to_do.Count > 0)
					{
						var ids = new List<string>();
						while (orderID_to_do.Count > 0 && ids.Count < window)
							ids.Add(orderID_to_do.Dequeue());
						if (ids.Count > 0)
						{
							filters = new List<IFilter>();
							// Adds the shop filter only when the version compares greater than
							// Version15.
							if (Version > Version15)
								filters.Add(new FilterRange("id_shop", Configuration._SpecificConfig.ShopID));
							filters.Add(new FilterValues("id", ids));
							_Ctx.Logs.DoStep("Tirage commandes");
							Objects.Order order = new Objects.Order(this);
							order.ForEach(delegate ()
							{
								_Ctx.Logs.DoStep("Commande #{0}", order.ID);
								try
								{
									if (datesStates.ContainsKey(order.ID))
										ImportIntoVte(order, datesStates[order.ID]);
								}
								catch (Exception ex)
								{
									// Wraps a failure with the order ID. The exception leaves the
									// method before the mark is saved, so the next run retries
									// from the old mark.
									throw new Exception(String.Format("Erreur dans l'importation de la vente PrestaShop #{0}", order.ID), ex);
								}
							}, filters);
						}
					}

					if (maxLookedDate != null)
						__GetGlobalVar().Set(_Ctx, _GLOBAL_VAR_IMPORT_ORDER, maxLookedDate);

				}
				finally
				{
					Monitor.Exit(sync);
				}
			}
		}

		/// <summary>
		/// Fills the missing shop IDs of the given items by matching their local codes in the shop:
		/// EAN through product_suppliers of the main supplier, then GENCODE through combination
		/// ean13, then through ean13 of products without a default combination. Items that already
		/// have a PS_ProductID are left alone.
		/// </summary>
		public void Map(MapPSProducts productsMap)
		{
			if (productsMap.Count == 0)
				return;

			using (_Ctx.Logs.Do("Recherche correspondance Article Polaris / Article PrestaShop"))
			{
				Queue<HashSet<long>> queue = new Queue<HashSet<long>>();
				HashSet<long> currentArticlesToDo = null;
				foreach (var item in productsMap.Values)
				{
					// A new set starts once the current one holds more than 100 articles, so a set
					// holds at most 101.
					if (currentArticlesToDo == null || currentArticlesToDo.Count > 100)
					{
						currentArticlesToDo = new HashSet<long>();
						queue.Enqueue(currentArticlesToDo);
					}

					if (item.PS_ProductID == null)
					{
						currentArticlesToDo.Add(item.P_NoArticle);
					}
				}
				while (queue.Count > 0)
				{
					currentArticlesToDo = queue.Dequeue();
					// On commence par retrouver des EANs
					if (currentArticlesToDo.Count > 0)
					{
						Dictionary<string, MapPSProductItem> productsByEAN = new Dictionary<string, MapPSProductItem>();
						Dictionary<string, MapPSProductItem> productsByGENCODE = new Dictionary<string, MapPSProductItem>();
						_Ctx.SQLReader(String.Format(@"SELECT cco.type, TRIM(cco.code)::VARCHAR, a.no_article
															FROM article AS a 
															LEFT JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille)
															LEFT JOIN code AS cco ON (cco.no_code = cc.no_code)
															WHERE a.no_article IN ({0})", StringSQL.GenerationIN(currentArticlesToDo)), delegate (SQLReaderResult result)
															{																
																string code = result.DataReader.GetString(1);
																if (code != null)
																	code = code.Trim();
																long no_article = result.DataReader.GetInt64(2);
																// Code type 0 is an EAN and any other type a
																// GENCODE. For each code, the first article seen is
																// kept.
																if (currentArticlesToDo.Contains(no_article))
																{
																	if (result.DataReader.GetInt32(0) == 0)
																	{
																		if (!productsByEAN.ContainsKey(code))
																			productsByEAN.Add(code, productsMap[no_article]);
																	}
																	else
																	{
																		if (!productsByGENCODE.ContainsKey(code))
																			productsByGENCODE.Add(code, productsMap[no_article]);
																	}
																}
															});
						if (productsByEAN.Count > 0)
						{
							ReadValues("product_suppliers", "product_supplier", new string[] { "product_supplier_reference", "id_product", "id_product_attribute" }, delegate (Dictionary<string, string> values)
							{
								string ean = values["product_supplier_reference"];
								if (productsByEAN.ContainsKey(ean))
								{
									MapPSProductItem item = productsByEAN[ean];
									item.PS_ProductID = values["id_product"];
									if (values["id_product_attribute"] != null && values["id_product_attribute"] != "" && values["id_product_attribute"] != "0")
										item.PS_CombinationID = values["id_product_attribute"];
								}
							}, null, new IFilter[] { new FilterRange("id_supplier", Configuration.PrestaShopSupplierID), new FilterValues("product_supplier_reference", productsByEAN.Keys) });
						}
						if ((Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontUseGENCODEToSync) == 0)
						{
							// Skips GENCODE lookups for articles already found through their EAN.
							foreach (string key in new List<string>(productsByGENCODE.Keys))
							{
								if (productsByGENCODE[key].PS_ProductID != null)
									productsByGENCODE.Remove(key);
							}
							if (productsByGENCODE.Count > 0)
							{
								ReadValues("combinations", "combination", new string[] { "ean13", "id", "id_product" }, delegate (Dictionary<string, string> values)
								{
									string ean = values["ean13"];
									if (productsByGENCODE.ContainsKey(ean))
									{
										MapPSProductItem item = productsByGENCODE[ean];
										// Only sets IDs still missing. A matched code is removed,
										// so the product query below asks only for the rest.
										if (item.PS_ProductID == null)
										{
											item.PS_CombinationID = values["id"];
											item.PS_ProductID = values["id_product"];
										}
										productsByGENCODE.Remove(ean);
									}
								}, null, new IFilter[] { new FilterValues("ean13", productsByGENCODE.Keys) });
							}
							if (productsByGENCODE.Count > 0)
							{
								// N'a pas trouvé de 'déclinaison' directe, on essaye sur un système avec un seul article par modèle (sans déclinaison)
								ReadValues("products", "product", new string[] { "ean13", "quantity", "id", "id_default_combination" }, delegate (Dictionary<string, string> values)
								{
									string id_default_combination = values["id_default_combination"];
									if (id_default_combination == null || id_default_combination == "")
									{
										string ean = values["ean13"];
										if (productsByGENCODE.ContainsKey(ean))
										{
											MapPSProductItem item = productsByGENCODE[ean];
											if (item.PS_ProductID == null)
											{
												item.PS_ProductID = values["id"];
											}
											productsByGENCODE.Remove(ean);
										}
									}
								}, null, new IFilter[] { new FilterValues("ean13", productsByGENCODE.Keys) });
							}
						}
					}
				}
				// Called after the mapping so productsMap rebuilds any cached data from the
				// updated items.
				productsMap.InvalideCache();
			}
		}

		/// <summary>
		/// Clears the promotion cursor so the next SyncPromos starts over.
		/// </summary>
		public void MarkSyncAllPromos()
		{
			MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "promos_syncinfo");
			mapCat.Set(_Ctx, 1, "");
			mapCat.Set(_Ctx, 2, "");
		}

		/// <summary>
		/// One shop batch of articles touched by price-reduction changes, with the cursor values
		/// reached at its last row.
		/// </summary>
		private class PromoSyncWorkDataSet
		{
			public string t_lastmodif;
			public long last_no;
			public int WorkSize = 0;
			public MapPSProducts todo = new MapPSProducts();
		}

		/// <summary>
		/// Periods of one store-level promotion. Dates holds the start dates followed by the end
		/// moment, so N+1 dates make N periods.
		/// </summary>
		private class PlanPromo
		{
			public bool solde;
			public DateTime[] Dates;
		}

		/// <summary>
		/// One article's stake in a promotion: which store promotion it is, and the percentage for
		/// each of up to six periods.
		/// </summary>
		private class PromoInfoItem
		{
			public long no_solde;
			public decimal[] pourcentage = new decimal[6];
		}

		/// <summary>
		/// An article to map to the shop, together with every active promotion that applies to it.
		/// </summary>
		private class PromoInfoToDo : MapPSProductItem
		{
			public List<PromoInfoItem> Promos = new List<PromoInfoItem>();
		}

		/// <summary>
		/// Rebuilds the shop's specific prices for articles whose local price reductions changed
		/// since the cursor. For each batch it maps articles to shop IDs, deletes their plain
		/// specific prices and creates one percentage price per promotion period. It runs only from
		/// 1.6 and when prices are managed.
		/// </summary>
		public void SyncPromos()
		{
			/**
			 * Synchronisation antagoniste, on ne veut pas faire cette tâche pendant une vente ou une synchronisation 
			 * des stocks
			 **/
			if (Version < Version16)
				return;

			if ((Configuration._SpecificConfig.Options & PSSOptions.DontManagePrice) > 0)
				return;

			// Shares slot 0 with SyncStocks, so promotions and stocks are never written at the
			// same time.
			object sync = _ObjsSync[0];
			if (!Monitor.TryEnter(sync, 1000))
			{
				_Ctx.Logs.Warning("La synchronisation des soldes et promotions est annulée car une autre est déjà en cours");
				return;
			}

			try
			{
				using (_Ctx.Logs.Do("Synchronisation des soldes et promotions"))
				{
					MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "promos_syncinfo");

					// Promotion plans cached across all passes of this run, keyed by store
					// promotion number.
					Dictionary<long, PlanPromo> plansPromo = new Dictionary<long, PlanPromo>();
					// Shop IDs found in earlier batches. New items take their IDs from here before
					// Map is called.
					MapPSProducts generalProductMap = new MapPSProducts();

					HashSet<long> reuseID = new HashSet<long>();

					int totalToDo = 0;
					int countDone = 0;

					bool somethingHasBeenDone = true;
					while (somethingHasBeenDone)
					{
						_Ctx.ProgressTraitment.CancelCheck();
						somethingHasBeenDone = false;
						string lastmodif = mapCat.Interne2Externe(_Ctx, 1);
						string lastid = mapCat.Interne2Externe(_Ctx, 2);
						if (lastmodif == null || lastmodif == "")
							lastmodif = "2000-01-01";
						if (lastid == null || lastid == "")
							lastid = "0";

						PromoSyncWorkDataSet currentDS = null;
						List<PromoSyncWorkDataSet> todoList = new List<PromoSyncWorkDataSet>();
						Dictionary<long, PromoInfoToDo> todoListByArticle = new Dictionary<long, PromoInfoToDo>();

						int workSize = 0;

						// Keyset pagination on the latest of the three modification times, with
						// ties broken by the reduction row number. Only reference-store articles
						// that are not quarantined and have a size are included.
						string where = String.Format(@"FROM soldeprix AS sp
													 LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
													 LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)
													 LEFT JOIN article AS a ON (a.no_article = sp.no_article)
													 LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
													 LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
													 LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)                                                                
												   WHERE 
														a.quarantaine = 0 AND c.quarantaine = 0 AND m.quarantaine = 0 AND
														lt.libelle <> '.' AND lt.libelle <> '' AND a.no_magasin = {2} AND 
														(GREATEST(sp.t_lastmodif, sm.t_lastmodif, se.t_lastmodif)::VARCHAR > '{0}' OR (GREATEST(sp.t_lastmodif, sm.t_lastmodif, se.t_lastmodif)::VARCHAR = '{0}' AND sp.no_soldeprix > '{1}'))
												   ", FormatString.SqlEscape(lastmodif), FormatString.SqlEscape(lastid), Configuration.NoMagasinRef);

						_Ctx.SQLReader(String.Format(@"SELECT a.no_article, sp.no_soldeprix, GREATEST(sp.t_lastmodif, sm.t_lastmodif, se.t_lastmodif)::VARCHAR
														{0}
														ORDER BY GREATEST(sp.t_lastmodif, sm.t_lastmodif, se.t_lastmodif)::VARCHAR ASC, sp.no_soldeprix ASC
														LIMIT {1}", where, SyncPromosPolarisWindowSize), delegate (SQLReaderResult result)
														{
															long no_article = result.DataReader.GetInt64(0);

															if (currentDS == null)
															{
																currentDS = new PromoSyncWorkDataSet();
																todoList.Add(currentDS);
															}

															// An article gets one entry per batch. A new batch
															// starts only when a new article arrives after 100
															// rows, so all consecutive rows of an article stay
															// together.
															if (!currentDS.todo.ContainsKey(no_article))
															{
																if (currentDS.WorkSize >= SyncPromosPrestaShopWindowSize)
																{
																	currentDS = new PromoSyncWorkDataSet();
																	todoList.Add(currentDS);
																}

																PromoInfoToDo item = null;
																// The same item object is shared when an article
																// appears again in a later batch.
																if (!todoListByArticle.ContainsKey(no_article))
																{
																	item = new PromoInfoToDo();
																	item.P_NoArticle = no_article;
																	if (generalProductMap.ContainsKey(no_article))
																	{
																		var giProduct = generalProductMap[no_article];
																		item.PS_ProductID = giProduct.PS_ProductID;
																		item.PS_CombinationID = giProduct.PS_CombinationID;
																	}
																	todoListByArticle.Add(no_article, item);
																}
																else
																	item = todoListByArticle[no_article];

																currentDS.todo.Add(no_article, item);
															}
															somethingHasBeenDone = true;
															currentDS.t_lastmodif = result.DataReader.GetString(2);
															currentDS.last_no = result.DataReader.GetInt64(1);
															currentDS.WorkSize++;
															++workSize;
														});
						if (workSize + countDone > totalToDo)
						{
							totalToDo = 0;
							countDone = 0;
							_Ctx.SQLReader("SELECT COUNT(*) " + where, delegate (SQLReaderResult result)
							{
								totalToDo = result.DataReader.GetInt32(0);
							});
						}

						HashSet<long> soldesManquants = new HashSet<long>();

						if (todoListByArticle.Count > 0)
						{
							// Loads every current internet promotion with an empty code for these
							// articles, whatever changed. Each row adds one promotion with its six
							// percentages.
							_Ctx.SQLReader(String.Format(@"SELECT sp.no_article, sm.no_soldemagasin, sp.no_soldeprix, sp.p1, sp.p2, sp.p3, sp.p4, sp.p5, sp.p6
																  FROM soldeprix AS sp 
																	LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
																	LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)
																  WHERE 
																	sp.no_article IN ({0}) AND
																	se.quarantaine = 0 AND sp.quarantaine = 0 AND sm.quarantaine = 0 AND sm.date_fin >= CURRENT_DATE AND 
																	se.internet AND se.code = ''
																	", StringSQL.GenerationIN(todoListByArticle.Keys)), delegate (SQLReaderResult result)
																	{
																		PromoInfoItem info = new PromoInfoItem();
																		info.no_solde = result.DataReader.GetInt64(1);
																		// Plans not yet cached are collected here and loaded
																		// once below.
																		if (!plansPromo.ContainsKey(info.no_solde))
																			soldesManquants.Add(info.no_solde);
																		for (int i = 0; i < info.pourcentage.Length; ++i)
																			info.pourcentage[i] = result.DataReader.GetDecimal(3 + i);
																		todoListByArticle[result.DataReader.GetInt64(0)].Promos.Add(info);
																	});
						}
						todoListByArticle = null;

						if (soldesManquants.Count > 0)
						{
							_Ctx.SQLReader(String.Format(@"SELECT sm.no_soldemagasin, sm.date1, sm.date2, sm.date3, sm.date4, sm.date5, sm.date6, sm.date_fin, se.promotion
														FROM soldemagasin AS sm
														LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)
														WHERE sm.no_soldemagasin IN ({0})
														", StringSQL.GenerationIN(soldesManquants)), delegate (SQLReaderResult result)
														{
															long no_solde = result.DataReader.GetInt64(0);
															PlanPromo plan = new PlanPromo();
															// A row whose promotion flag is false is treated as
															// a sale, and its first date is moved to 08:00.
															plan.solde = !result.DataReader.GetBoolean(8);
															List<DateTime> cpyD = new List<DateTime>();
															for (int i = 0; i < 6; ++i)
															{
																if (result.DataReader.GetString(i + 1) != null)
																	cpyD.Add(result.DataReader.GetDateTime(i + 1));
															}
															// The end moment is the last second of the end date.
															// For example, dates d1 and d2 with end E give [d1,
															// d2, E 23:59:59], so there are two periods.
															cpyD.Add(result.DataReader.GetDateTime(7).AddDays(1).AddSeconds(-1));
															plan.Dates = cpyD.ToArray();
															if (plan.Dates.Length > 0 && plan.solde)
															{
																plan.Dates[0] = plan.Dates[0].Date.AddHours(8);
															}
															plansPromo[no_solde] = plan;
														});
						}

						foreach (PromoSyncWorkDataSet ds in todoList)
						{
							_Ctx.ProgressTraitment.CancelCheck();
							// Every listed batch had at least one row, so last_no is set. Batches
							// with no articles are skipped.
							if (ds.last_no != 0 && ds.todo.Count > 0)
							{
								_Ctx.Logs.DoStep("{0}/{1} ({2}%)", countDone, totalToDo, countDone * 100 / (totalToDo == 0 ? 1 : totalToDo));

								ds.todo.Delete(reuseID);
								// Map fills the missing shop IDs. The found pairs are then copied
								// into generalProductMap for later batches.
								Map(ds.todo);
								ds.todo.DeleteAllNotFound(reuseID);
								foreach (var item in ds.todo.Values)
								{
									if (!generalProductMap.ContainsKey(item.P_NoArticle))
									{
										MapPSProductItem citem = new MapPSProductItem(item.P_NoArticle);
										citem.PS_ProductID = item.PS_ProductID;
										citem.PS_CombinationID = item.PS_CombinationID;
										generalProductMap.Add(citem);
									}
								}

								if (ds.todo.Count > 0)
								{
									Queue<string> reusableIDs = new Queue<string>();
									// Collects the plain specific prices of these products:
									// shop-wide, any currency, country, group and customer, no
									// cart or rule, from quantity 1. Combination-level prices are
									// kept only when the combination belongs to the batch;
									// product-level prices are always kept.
									ReadValues("specific_prices", "specific_price", new string[] { "id", "id_product_attribute" }, (Dictionary<string, string> values) =>
									{
										if (values["id_product_attribute"] != null && values["id_product_attribute"] != "0" && values["id_product_attribute"] != "")
										{
											if (ds.todo.GetByCombinationID(values["id_product_attribute"]) != null)
											{
												reusableIDs.Enqueue(values["id"]);
											}
										}
										else
										{
											reusableIDs.Enqueue(values["id"]);
										}
									}, filters: new IFilter[] { new FilterRange("id_shop", Configuration._SpecificConfig.ShopID),
																new FilterRange("id_cart", "0"),
																new FilterRange("id_currency", "0"),
																new FilterRange("id_country", "0"),
																new FilterRange("id_group", "0"),
																new FilterRange("id_customer", "0"),
																new FilterRange("id_specific_price_rule", "0"),
																new FilterRange("from_quantity", "1"),
																new FilterValues("id_product", ds.todo.GetPSProductsIDList()) });

									// Drains the queue, deleting each collected specific price by
									// ID before any new price is created.
									while (reusableIDs.Count > 0)
									{
										Objects.SpecificPrice price = new Objects.SpecificPrice(this);
										price.__SetPrestaShopID(reusableIDs.Dequeue());
										price.Delete(); // Important, sinon ça ne marche pas :(
									}

									foreach (PromoInfoToDo tod in ds.todo.Values)
									{
										foreach (var promo in tod.Promos)
										{
											if (plansPromo.ContainsKey(promo.no_solde))
											{
												var plan = plansPromo[promo.no_solde];
												if (plan != null)
												{
													// One specific price per period: period i runs from
													// Dates[i] to Dates[i+1] with percentage i, tax
													// included. A product-level item stores combination
													// "0".
													for (int i = 0; i < plan.Dates.Length - 1; ++i)
													{
														Objects.SpecificPrice specificPrice = new Objects.SpecificPrice(this);
														// Loads a queued ID when one is left. Otherwise the
														// object stays new and Store creates it.
														if (reusableIDs.Count > 0)
															specificPrice.Load(reusableIDs.Dequeue());
														specificPrice.ScratchFromZero();
														specificPrice.ProductID.Value = tod.PS_ProductID;
														specificPrice.CombinationID.Value = tod.PS_CombinationID == null ? "0" : tod.PS_CombinationID;
														specificPrice.ReductionType.Value = "percentage";
														specificPrice.Reduction.Value = promo.pourcentage[i];
														specificPrice.ReductionTax.Value = true;
														specificPrice.From.Value = plan.Dates[i];
														specificPrice.To.Value = plan.Dates[i + 1];
														specificPrice.Store();
													}
												}
											}
										}
									}

									// Deletes any IDs still queued after creation.
									while (reusableIDs.Count > 0)
									{
										Objects.SpecificPrice price = new Objects.SpecificPrice(this);
										if (price.Load(reusableIDs.Dequeue()))
											price.Delete(); // Important, sinon ça ne marche pas :(
									}
								}

								countDone += ds.WorkSize;
								mapCat.Set(_Ctx, 1, ds.t_lastmodif);
								mapCat.Set(_Ctx, 2, ds.last_no.ToString());
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Clears the unpublish cursor so the next Depublication reviews everything again.
		/// </summary>
		public void MarkResyncDepublication()
		{
			MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "unpublish_syncinfo");
			mapCat.Set(_Ctx, 1, "");
			mapCat.Set(_Ctx, 2, "");
		}

		/// <summary>
		/// One shop batch of EAN codes to unpublish, with the cursor values reached at its last
		/// row.
		/// </summary>
		private class UnpublishWorkDataSet
		{
			public string t_lastmodif;
			public string last_code;
			public int WorkSize = 0;
			public HashSet<string> todoEAN = new HashSet<string>();
		}

		/// <summary>
		/// Removes from the shop the EAN-coded articles that have a positive price but are
		/// quarantined, or unpublished for this site. It deletes their combinations and deactivates
		/// products left without combinations. It pages through a cursor in batches of 100 and runs
		/// only from 1.6.
		/// </summary>
		public void Depublication()
		{
			/**
			 * Synchronisation antagoniste, on ne veut pas faire cette tâche pendant une vente ou une synchronisation 
			 * des stocks
			 **/
			if (Version < Version16)
				return;

			// Slot 5 is used only by this job.
			object sync = _ObjsSync[5];
			if (!Monitor.TryEnter(sync, 1000))
			{
				_Ctx.Logs.Warning("La dépublication des produits catalogue est annulée car une autre est déjà en cours");
				return;
			}

			try
			{
				using (_Ctx.Logs.Do("Dépublication des produits catalogue"))
				{
					MegaMappageCategory mapCat = Mappage.GetCategory(_Ctx, "unpublish_syncinfo");
					int totalToDo = 0;
					int countDone = 0;

					bool somethingHasBeenDone = true;
					while (somethingHasBeenDone)
					{
						_Ctx.ProgressTraitment.CancelCheck();
						somethingHasBeenDone = false;
						string lastmodif = mapCat.Interne2Externe(_Ctx, 1);
						string lastid = mapCat.Interne2Externe(_Ctx, 2);
						if (lastmodif == null || lastmodif == "")
							lastmodif = "2000-01-01";
						if (lastid == null || lastid == "")
							lastid = "0";
						UnpublishWorkDataSet currentDS = null;
						List<UnpublishWorkDataSet> todoList = new List<UnpublishWorkDataSet>();

						// The cursor time is the latest modification among the site-publication
						// row, the article, the model and the criterion.
						string tlSQLColumns = "GREATEST(sic.t_lastmodif, a.t_lastmodif, m.t_lastmodif, c.t_lastmodif)::VARCHAR";

						int workSize = 0;

						// Only type 0 codes (EAN) are selected, after the cursor, with a positive
						// price and a real size, and only when something is quarantined or the
						// site marks the criterion unpublished.
						string where = String.Format(@"FROM article AS a 
																LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
																LEFT JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille)
																LEFT JOIN code AS cco ON (cco.no_code = cc.no_code)
																LEFT JOIN critmod AS c ON (c.no_critmod = cc.no_critmod)
																LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)
																LEFT JOIN si_critmod AS sic ON (sic.no_critmod = c.no_critmod AND sic.no_si_site = {4})
																WHERE cco.type = 0 
																		AND ({5} > '{1}' OR ({5} = '{1}' AND TRIM(cco.code::VARCHAR) > '{2}'))
																		AND (a.pva > 0) 
																		AND (lt.libelle <> '.' AND lt.libelle <> '')
																		AND (c.quarantaine <> 0 OR m.quarantaine <> 0 OR a.quarantaine <> 0 OR sic.published = 0)
																", SyncPromosPolarisWindowSize, FormatString.SqlEscape(lastmodif), FormatString.SqlEscape(lastid), StringSQL.GenerationIN(Configuration.NosMagasinStock), Configuration.NoSite, tlSQLColumns);


						_Ctx.SQLReader(String.Format(@"SELECT TRIM(cco.code::VARCHAR),
															{2}
														{0}
														ORDER BY {2} ASC, TRIM(cco.code::VARCHAR) ASC
														LIMIT {1}", where, SyncPromosPolarisWindowSize, tlSQLColumns), delegate (SQLReaderResult result)
														{
															string code = result.DataReader.GetString(0);
															if (code != null)
																code = code.Trim();

															// A new batch starts every 100 rows, reusing the
															// promotion batch size.
															if (currentDS == null || currentDS.WorkSize >= SyncPromosPrestaShopWindowSize)
															{
																currentDS = new UnpublishWorkDataSet();
																todoList.Add(currentDS);
															}

															currentDS.t_lastmodif = result.DataReader.GetString(1);
															currentDS.last_code = code;

															currentDS.todoEAN.Add(code);

															somethingHasBeenDone = true;
															currentDS.WorkSize++;
															++workSize;
														});

						if (workSize + countDone > totalToDo)
						{
							totalToDo = 0;
							countDone = 0;
							_Ctx.SQLReader("SELECT COUNT(*) " + where, delegate (SQLReaderResult result)
							{
								totalToDo = result.DataReader.GetInt32(0);
							});
						}

						foreach (UnpublishWorkDataSet ds in todoList)
						{
							_Ctx.ProgressTraitment.CancelCheck();
							if (ds.last_code != null)
							{
								_Ctx.Logs.DoStep("{0}/{1} ({2}%)", countDone, totalToDo, countDone * 100 / (totalToDo == 0 ? 1 : totalToDo));

								if (ds.todoEAN.Count > 0)
								{
									// Looks up the codes among the main supplier's product
									// references.
									ReadValues("product_suppliers", "product_supplier", new string[] { "id_product", "id_product_attribute" }, (data) =>
									{
										if (data["id_product_attribute"] != null && data["id_product_attribute"] != "" && data["id_product_attribute"] != "0")
										{
											var combi = new Objects.Combination(this);
											if (combi.Load(data["id_product_attribute"]))
											{
												// The default flag is read before deleting. When the
												// deleted combination was the default, the product
												// gets a new default through
												// EModele.SetDefaultCombination.
												bool isdefault = combi.IsDefault.Value;
												combi.Delete();
												if (isdefault)
												{
													var pr = new Objects.Product(this);
													if (pr.Load(data["id_product"]))
														EModele.SetDefaultCombination(this, pr);
												}
											}
										}
										var prod = new PrestaShop.Objects.Product(this);
										if (prod.Load(data["id_product"]))
										{
											// The product is deactivated only when no combinations
											// remain. This applies both to product-level entries
											// and after a combination was deleted.
											if (prod.Associations.CombinationsID.Count == 0)
											{
												prod.Active.Value = false;
												prod.Store();
											}
										}
									}, null, new IFilter[] { new FilterValues("id_supplier", new String[] { Configuration.PrestaShopSupplierID }), new FilterValues("product_supplier_reference", ds.todoEAN) });
								}

								countDone += ds.WorkSize;
								mapCat.Set(_Ctx, 1, ds.t_lastmodif);
								mapCat.Set(_Ctx, 2, ds.last_code);
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// One shop batch of stock codes split by type, with the cursor values reached at its last
		/// row.
		/// </summary>
		private class StockSyncWorkDataSet
		{
			public string t_lastmodif;
			public string last_code;
			public int WorkSize = 0;
			public HashSet<string> todoEAN = new HashSet<string>();
			public HashSet<string> todoGENCODE = new HashSet<string>();
		}

		/// <summary>
		/// Matching state for one local article. P_ fields are local values; PS_ fields are the
		/// shop's. A null PS_CombinationID means a product without combinations.
		/// </summary>
		private class StockInfoToDo
		{
			public string PS_ProductID = null;
			public string PS_CombinationID = null;
			public int PS_Stock;
			public decimal PS_PVHT;
			public decimal PS_PA;
			/// <summary>
			/// Local stock summed over the stock stores. The sync routines reduce it by the
			/// reserved quantity.
			/// </summary>
			public int P_Stock;
			public decimal P_PVTTC;
			public decimal P_PVHT;
			public decimal P_PA;
		}

		public void MarkResyncAll(IPrestaShopExporter exporter)
		{
			// Ignores null, which covers the extended-information exporters when their option is
			// off.
			if (exporter != null)
				exporter.MarkForResyncAll();
		}

		/// <summary>
		/// Flags every catalogue exporter for a full resync and clears the unpublish cursor.
		/// </summary>
		public void MarkSyncAllProducts()
		{
			MarkResyncAll(MarqueExporter);
			MarkResyncAll(CategorieNoExporter);
			MarkResyncAll(CategorieRayonExporter);
			MarkResyncAll(CategorieFamilleExporter);
			MarkResyncAll(CategorieRFSExporter);
			MarkResyncAll(InformationsEtendues);
			MarkResyncAll(CollectionExporter);
			MarkResyncAll(SaisonExporter);
			MarkResyncAll(RFSExporter);
			MarkResyncAll(NiveauJumele);
			foreach (var nv in NiveauExporter)
				MarkResyncAll(nv);
			MarkResyncAll(TailleExporter);
			MarkResyncAll(TagExporter);
			MarkResyncAll(Modele_ArticleExporter);
			MarkResyncAll(Modele_MultipleExporter);
			MarkResyncAll(Modele_OneExporter);
			MarkResyncAll(Modele_SimpleExporter);
			MarkResyncAll(ArticleExporter);
			MarkResyncDepublication();
		}

		/// <summary>
		/// Runs the catalogue exporters in a fixed order under slot 1: brands, categories, extended
		/// information, levels, sizes, tags, then models according to the catalogue method, then
		/// articles. The lock is released in finally even if an exporter throws.
		/// </summary>
		public void SyncProducts()
		{
			object sync = _ObjsSync[1];
			if (!Monitor.TryEnter(sync, 1000))
			{
				_Ctx.Logs.Warning(LoadResources.LoadPack.Translate("L'exportation du catalogue est annulée car une autre est déjà en cours"));
				return;
			}

			try
			{
				PrestaShopXmlConfig config = Configuration._SpecificConfig;

				MarqueExporter.SyncChanges();

				// With smart categories on, a CategoryIndex from 1 to 4 uses the single
				// numbered-category exporter. Any other index uses the department, family and RFS
				// exporters.
				if ((Configuration._SpecificConfig.Options & PSSOptions.ActivateSmartCategoriesSynchronisation) > 0)
				{
					if (config.CategoryIndex > 0 && config.CategoryIndex < 5)
						CategorieNoExporter.SyncChanges();
					else
					{
						CategorieRayonExporter.SyncChanges();
						CategorieFamilleExporter.SyncChanges();
						CategorieRFSExporter.SyncChanges();
					}
				}

				if (InformationsEtendues != null)
				{
					InformationsEtendues.SyncChanges(true);
					CollectionExporter.SyncChanges();
					SaisonExporter.SyncChanges();
					RFSExporter.SyncChanges();
				}
				
				// The twin-level exporter replaces the four separate level exporters when its
				// option is set.
				if ((Configuration._SpecificConfig.Options & PSSOptions.ActivateSmartLevelsLevel2025Ecsel) > 0) {
					NiveauJumele.SyncChanges();
				} else { 
					for (int i = 0; i < NiveauExporter.Length; ++i)
						NiveauExporter[i].SyncChanges(true);
				}
				TailleExporter.SyncChanges();
				if ((Configuration._SpecificConfig.Options & PSSOptions.ActivateTags) > 0)
					TagExporter.SyncChanges();
				// Natural runs both multi-reference and single-reference models. Strict runs plain
				// models. Unstrict exports one product per article and skips the separate article
				// export below.
				switch (Configuration._SpecificConfig.CatalogMethod)
				{
					case PrestaShopCatalogMethod.Natural:
						Modele_MultipleExporter.SyncChanges();
						Modele_OneExporter.SyncChanges(true);
						break;
					case PrestaShopCatalogMethod.Strict:
						Modele_SimpleExporter.SyncChanges();
						break;
					case PrestaShopCatalogMethod.Unstrict:
						Modele_ArticleExporter.SyncChanges(true);
						break;
				}
				if (Configuration._SpecificConfig.CatalogMethod != PrestaShopCatalogMethod.Unstrict)
				{
					ArticleExporter.InitPhotoCache();
					ArticleExporter.SyncChanges(true);
				}
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Finds the shop product ID for a model under the configured catalogue method. In Unstrict
		/// mode it tries the given articles in order and stops at the first non-null answer. A
		/// result of "0" or "" becomes null.
		/// </summary>
		public string findNoProductForNoModele(long no_modele, params long[] no_articles)
		{
			string productID = null;
			switch (Configuration._SpecificConfig.CatalogMethod)
			{
				case PrestaShopCatalogMethod.Natural:
					productID = Modele_MultipleExporter.FindPrestaShopIDFor(no_modele);
					if (productID == null || productID == "0" || productID == "")
						productID = Modele_OneExporter.FindPrestaShopIDFor(no_modele);
					break;
				case PrestaShopCatalogMethod.Strict:
					productID = Modele_SimpleExporter.FindPrestaShopIDFor(no_modele);
					break;
				case PrestaShopCatalogMethod.Unstrict:
					if (no_articles != null)
						foreach (var no_article in no_articles)
						{
							productID = Modele_ArticleExporter.FindPrestaShopIDFor(no_article);
							if (productID != null)
								break;
						}
					break;
			}
			if (productID == "0" || productID == "")
				productID = null;
			return productID;
		}

		/// <summary>
		/// Category holding the import marks, keyed by the _GLOBAL_VAR_* slots.
		/// </summary>
		MegaMappageCategory __GetGlobalVar()
		{
			return Mappage.GetCategory(_Ctx, "globalVar");
		}

		/// <summary>
		/// Returns defaultValue only when the slot is missing. An empty stored value is returned as
		/// it is.
		/// </summary>
		string __GetGlobalVar(long no_globalVar, string defaultValue = null)
		{
			string result = __GetGlobalVar().Interne2Externe(_Ctx, no_globalVar);
			if (result == null)
				return defaultValue;
			return result;
		}

		/// <summary>
		/// Queues a replicated update that blanks the external value of every item in this
		/// mapping's categories whose name ends in _syncinfo. This resets the stock, promotion and
		/// unpublish cursors. The local cache is then reset.
		/// </summary>
		public void PlanResyncAll()
		{
			Instruction ins = new InstructionUpdateWithCondition("mega_mappage_item", new Field[] { new Field("no_externe", "") }, String.Format("no_mega_mappage_category IN (SELECT no_mega_mappage_category FROM mega_mappage_category WHERE no_mega_mappage_map = {0} AND nom LIKE '%_syncinfo' )", Mappage.MappageID));
			_Ctx.SendToReplicateur(ins, RepPriorities.NotInQueue, JobTypes.Secondary);
			Mappage.ResetCache();
		}

		/// <summary>
		/// Under slot 3, imports customers, exports customers, imports addresses and exports
		/// addresses, in that order.
		/// </summary>
		public void SyncClients()
		{
			object sync = _ObjsSync[3];
			if (!Monitor.TryEnter(sync, 1000))
			{
				_Ctx.Logs.Warning("La synchronisation des données clientèle est annulée car une autre est déjà en cours");
				return;
			}

			try
			{
				ImportCustomers();
				ClientExporter.SyncChanges(true);
				ImportAddresses();
				AdresseExporter.SyncChanges();
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Imports non-deleted shop addresses updated since the slot 6 mark through a SOAP address
		/// request, linking them in the "adresses" mapping. An address is imported only when both
		/// its country and its customer resolve to local numbers.
		/// </summary>
		protected void ImportAddresses()
		{
			string lastImport = __GetGlobalVar(_GLOBAL_VAR_IMPORT_ADRESSE, "");

			IFilter[] filters = GetFiltersDateUpdate(lastImport);
			filters = GetFiltersDeleted(filters);

			using (lastImport == null || lastImport == "" ? _Ctx.Logs.Do("Revue de toutes les adresses pour importation") : _Ctx.Logs.Do("Importation des adresses depuis le {0}", lastImport))
			{
				string lastSavedImportDate = null;
				bool paysImported = false;
				bool clientImported = false;
				MegaMappageCategory mappageAdresse = Mappage.GetCategory(_Ctx, "adresses");
				MegaMappageCategory mappagePays = Mappage.GetCategory(_Ctx, "pays");
				MegaMappageCategory mappageClient = Mappage.GetCategory(_Ctx, "clients");
				// Always false here, so the mark is saved once after the loop.
				bool canServerSupportBigSort = this.canServerSupportBigSort();
				Address adresse = new Address(this);
				adresse.ForEach(delegate ()
				{
					_Ctx.Logs.DoStep("PS #" + adresse.ID);

					// The mark moves to the greatest SyncMark seen, even for addresses that are
					// skipped.
					if (String.Compare(adresse.SyncMark.Value, lastImport) > 0)
						lastImport = adresse.SyncMark.Value;

					long my_country = 0;
					long my_customer = 0;
					#region pays
					my_country = mappagePays.Externe2Interne(_Ctx, adresse.CountryID.Value);
					// An unknown country triggers one country export per run, followed by a second
					// lookup.
					if (my_country == 0 && !paysImported)
					{
						PaysExporter.SyncChanges();
						paysImported = true;
						my_country = mappagePays.Externe2Interne(_Ctx, adresse.CountryID.Value);
					}
					#endregion
					#region client
					if (my_country != 0)
					{
						my_customer = mappageClient.Externe2Interne(_Ctx, adresse.CustomerID.Value);
						// Le client demandé est inconnu : soit il n'a jamais été importé...
						if (my_customer == 0)
						{
							// An unknown customer triggers at most one ImportCustomers call per
							// run, followed by a new lookup. Addresses of customers still unknown
							// after that are skipped.
							if (!clientImported)
							{
								// Soit on vient de l'importer et il n'avait pas été basculé dans le mappage, on évite une nouvelle importation inutile...
								clientImported = true;
								ImportCustomers();
								my_customer = mappageClient.Externe2Interne(_Ctx, adresse.CustomerID.Value);
								if (my_customer == 0)
									my_customer = mappageClient.Externe2Interne(_Ctx, adresse.CustomerID.Value);
							}
						}
						else
						{
							bool exists = false;
							_Ctx.SQLReader(String.Format("SELECT no_membre FROM membre WHERE no_membre = '{0}'", my_customer), delegate (SQLReaderResult result)
							{
								exists = true;
							});
							// Même chose si notre client trouvé est off...
							if (!exists)
							{
								// A mapping that points at a deleted member is removed, and the
								// address is skipped.
								mappageClient.Delete(_Ctx, my_customer, null, false);
								my_customer = 0;
							}
						}
					}
					#endregion
					if (my_country != 0 && my_customer != 0)
					{
						long existingNo = mappageAdresse.Externe2Interne(_Ctx, adresse.ID);

						/** Si non trouvé par cette méthode, on laisse la recherche s'éffectuer lors de l'appel SOAP */
						if (existingNo == 0)
						{
							// Looks for an existing address of the member or of the member's
							// family with the same first line, postcode, city and country. The
							// last matching row wins.
							_Ctx.SQLReader(String.Format(@"
													SELECT no_adresses
													FROM adresses
													WHERE
													  (no_membre = {0} OR no_adresses IN (SELECT fc.no_adresses FROM membre AS m LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) WHERE m.no_membre = {0}))
													  AND adresse1 = '{1}' AND code_postal = '{2}' AND ville = '{3}' AND no_pays = '{4}'", my_customer, FormatString.SqlEscape(adresse.Address1.Value.ToLower()), FormatString.SqlEscape(adresse.PostCode.Value.ToLower()), FormatString.SqlEscape(adresse.City.Value.ToLower()), my_country), delegate (SQLReaderResult result)
													  {
														  existingNo = result.DataReader.GetInt64(0);
													  });

							if (existingNo != 0)
								mappageAdresse.Set(_Ctx, existingNo, adresse.ID);
						}

						// Fields are sent in lower case. The company name is set only when it is
						// not empty.
						_Ctx.Logs.Info(String.Format("Importation de l'adresse #{0} - {1}", adresse.ID, adresse.Alias.Value));
						sydaZo.Importation.Requests.SOAPRequestAddress request = new sydaZo.Importation.Requests.SOAPRequestAddress();
						request.IsFromPush = true;
						request.IdSite = Configuration.NoSite.ToString();
						if (existingNo != 0)
							request.NoAdresse = existingNo.ToString();
						if (adresse.Company.Value != "")
							request.RaisonSociale = adresse.Company.Value.ToLower();
						request.Adresse1 = adresse.Address1.Value.ToLower();
						request.Adresse2 = adresse.Address2.Value.ToLower();
						request.Adresse3 = "";
						request.CodePostal = adresse.PostCode.Value.ToLower();
						request.Ville = adresse.City.Value.ToLower();
						request.Tel = adresse.Phone.Value.ToLower();
						request.NoPays = my_country.ToString();
						request.Libelle = adresse.Alias.Value.ToLower();
						request.NoMembre = my_customer.ToString();
						string reponse = request.Process(_Ctx, new StringBuilder());

						// For a new address the response is parsed as the new address number and
						// mapped.
						if (reponse != null && reponse != "" && existingNo == 0)
							mappageAdresse.Set(_Ctx, Convert.ToInt64(reponse), adresse.ID);

						if (lastSavedImportDate == null)
							lastSavedImportDate = lastImport;

						if (canServerSupportBigSort)
						{
							if (lastSavedImportDate != lastImport)
							{
								__GetGlobalVar().Set(_Ctx, _GLOBAL_VAR_IMPORT_ADRESSE, lastImport);
								lastSavedImportDate = lastImport;
							}
						}
						else
							lastSavedImportDate = lastImport;
					}
				}, filters, canServerSupportBigSort ? "date_upd_ASC" : null);

				// Saved only when at least one address was imported.
				if (lastSavedImportDate != null)
					__GetGlobalVar().Set(_Ctx, _GLOBAL_VAR_IMPORT_ADRESSE, lastImport);
			}
		}
	}
}
