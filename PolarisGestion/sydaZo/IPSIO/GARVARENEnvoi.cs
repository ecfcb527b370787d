/*
 * Pushes local database changes to a set of remote sites over HTTP from one background thread. The
 * thread loads site settings from si_site and magasin into garvarenSite objects, each holding one
 * status per pusher. Table invalidations mark those statuses dirty and wake the thread. Each pass
 * reloads settings when a generation counter has moved, then, per site, advances a stored sync
 * step and asks every pusher, in constructor order, for messages while it still needs a scan. A
 * KOK reply makes the code push the specific ids the site asked for. Errors become a 30-second
 * pause per site or in the loop.
 */
using logger;
using NetworkLayer.Utilitaires;
using RepCommon;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TemplateObjet;
using sydaZo.IPSIO.garvarenPushers;

namespace sydaZo.IPSIO
{
	[Obsolete]
	public class garvarenPushToServer
	{
		/// <summary>
		/// Thrown to abandon the current pass, either when the settings generation has changed or
		/// when revisions were reloaded. _PushWork rethrows it, and the thread loop swallows it
		/// without waiting, so the next iteration starts at once and reloads settings if needed.
		/// </summary>
		public class ResetException : Exception
		{
			public ResetException() : base(LoadResources.LoadPack.Translate("Réinitialisation demandée"))
			{
			}
		}

		/// <summary>
		/// _PushWork logs Reason when it catches this and runs the same site again, but only while
		/// the service is still started.
		/// </summary>
		public class RetryException : Exception
		{
			public readonly string Reason;

			public RetryException(string Reason)
			{
				this.Reason = Reason;
			}
		}

		/// <summary>
		/// ErrCode holds the reply code from SendToSite and ErrStr holds the reply body. An ErrStr
		/// that contains " IS CLOSED " is handled as a temporary closure rather than a hard error.
		/// </summary>
		public class PushException : Exception
		{
			public readonly string ErrCode;

			public readonly string ErrStr;

			public PushException(string ErrCode, string ErrStr) : base($"Le serveur du site a répondu de manière inattendue : {ErrCode}/{ErrStr}")
			{
				this.ErrCode = ErrCode;
				this.ErrStr = ErrStr;
			}

			public PushException(string ErrCode, string ErrStr, string Action) : base($"Erreur pendant «{Action}» : le serveur du site a répondu de manière inattendue : {ErrCode}/{ErrStr}")
			{
				this.ErrCode = ErrCode;
				this.ErrStr = ErrStr;
			}
		}

		public static bool Active;

		public readonly ReplicationDaemon ParentDaemon;

		/// <summary>
		/// Serializes Start and Stop so that two callers cannot both create a thread, and so that a
		/// stop cannot race a start.
		/// </summary>
		private readonly object _StartStopSync = new object();

		private bool _Started;

		/// <summary>
		/// Generation counter for the site settings. Every si_site invalidation or InvalidateConfig
		/// call increments it. Settings are reloaded whenever it differs from _ConfigFlushed.
		/// </summary>
		private int _ConfigFlush = 1;

		private System.Threading.Thread _PushThread;

		/// <summary>
		/// Auto-reset event that starts signaled, so the first wait returns immediately. Each Set
		/// cuts the 60-second idle wait short and releases a single wait.
		/// </summary>
		private System.Threading.EventWaitHandle _ThreadSignaling = new System.Threading.EventWaitHandle(initialState: true, System.Threading.EventResetMode.AutoReset);

		/// <summary>
		/// Replaced as a whole by _LoadConfig. Readers copy the reference into a local before
		/// iterating, so a reload does not change an array that is in use.
		/// </summary>
		private garvarenSite[] _Config;

		/// <summary>
		/// Generation that the current _Config was loaded for. It is compared with _ConfigFlush in
		/// the thread loop and in _Push.
		/// </summary>
		private int _ConfigFlushed;

		/// <summary>
		/// The list order is the order in which pushers run for each site in _PushWork.
		/// </summary>
		private List<garvarenPushers.garvarenPusher> _Pushers = new List<garvarenPushers.garvarenPusher>();

		/// <summary>
		/// Maps the table names a site sends back in a KOK reply to the pusher that builds the data
		/// for them.
		/// </summary>
		private Dictionary<string, garvarenPushers.garvarenPusher> _PushersByGARVARENName = new Dictionary<string, garvarenPushers.garvarenPusher>();

		private ProgressTraitment _PushTraitment;

		private readonly ULog _GARVAREN_General_Log;

		/// <summary>
		/// The order of the Add calls below fixes the push sequence. Dictionary.Add throws if two
		/// pushers share a garvarenName, so those names must be unique.
		/// </summary>
		public garvarenPushToServer(ReplicationDaemon ParentDaemon, ProgressTraitment PushTraitment)
		{
			this.ParentDaemon = ParentDaemon;
			_GARVAREN_General_Log = ParentDaemon.Logs.CreateLogOperation("garvaren");
			_PushTraitment = PushTraitment;
			_GARVAREN_General_Log.Debug("Redémarrage réplication site à partir de {0}", DateTime.UtcNow.Ticks);
			List<garvarenPushers.garvarenPusher> pushers = new List<garvarenPushers.garvarenPusher>();
			pushers.Add(new garvarenPushers.garvarenPusherConfig());
			pushers.Add(new garvarenPushers.garvarenPusherPays());
			pushers.Add(new garvarenPushers.garvarenPusherPhoto());
			pushers.Add(new garvarenPushers.garvarenPusherSequencePhoto());
			pushers.Add(new garvarenPushers.garvarenPusherSiAliasRedirection());
			pushers.Add(new garvarenPushers.garvarenPusherMagasin());
			pushers.Add(new garvarenPushers.garvarenPusherCollection());
			pushers.Add(new garvarenPushers.garvarenPusherCategorie1());
			pushers.Add(new garvarenPushers.garvarenPusherCategorie2());
			pushers.Add(new garvarenPushers.garvarenPusherCategorie3());
			pushers.Add(new garvarenPushers.garvarenPusherCategorie4());
			pushers.Add(new garvarenPushers.garvarenPusherGammePrix());
			pushers.Add(new garvarenPushers.garvarenPusherRayon());
			pushers.Add(new garvarenPushers.garvarenPusherFamille());
			pushers.Add(new garvarenPushers.garvarenPusherRFS());
			pushers.Add(new garvarenPushers.garvarenPusherMarque());
			pushers.Add(new garvarenPushers.garvarenPusherGroupeTag());
			pushers.Add(new garvarenPushers.garvarenPusherTag());
			pushers.Add(new garvarenPushers.garvarenPusherModele());
			pushers.Add(new garvarenPushers.garvarenPusherNiveau1());
			pushers.Add(new garvarenPushers.garvarenPusherNiveau2());
			pushers.Add(new garvarenPushers.garvarenPusherNiveau3());
			pushers.Add(new garvarenPushers.garvarenPusherNiveau4());
			pushers.Add(new garvarenPushers.garvarenPusherCritmod());
			pushers.Add(new garvarenPushers.garvarenPusherGrTailles());
			pushers.Add(new garvarenPushers.garvarenPusherTaille());
			pushers.Add(new garvarenPushers.garvarenPusherArticle());
			pushers.Add(new garvarenPushers.garvarenPusherArtMag());
			pushers.Add(new garvarenPushers.garvarenPusherPromos());
			pushers.Add(new garvarenPushers.garvarenPusherPrixSolde());
			pushers.Add(new garvarenPushers.garvarenPusherClient());
			pushers.Add(new garvarenPushers.garvarenPusherTypeCarteClient());
			pushers.Add(new garvarenPushers.garvarenPusherCarteClient());
			pushers.Add(new garvarenPushers.garvarenPusherAdresse());
			pushers.Add(new garvarenPushers.garvarenPusherBon());
			pushers.Add(new garvarenPushers.garvarenPusherTransporteur());
			pushers.Add(new garvarenPushers.garvarenPusherOrder());
			pushers.Add(new garvarenPushers.garvarenPusherOrderDetail());
			pushers.Add(new garvarenPushers.garvarenPusherReglement());
			pushers.Add(new garvarenPushers.garvarenPusherColis());
			pushers.Add(new garvarenPushers.garvarenPusherColisDetail());
			pushers.Add(new garvarenPushers.garvarenPusherGrillePorts());
			pushers.Add(new garvarenPushers.garvarenPusherDetailsGrillePorts());
			pushers.Add(new garvarenPushers.garvarenPusherUserRating());
			_Pushers.AddRange(pushers);
			foreach (garvarenPushers.garvarenPusher pusher in pushers)
			{
				_PushersByGARVARENName.Add(pusher.garvarenName, pusher);
			}
		}

		/// <summary>
		/// Holds one pooled connection for the whole load and always returns it in the finally
		/// block. The old sites' POP objects are stopped before the array swap, and the new ones
		/// are started after it.
		/// </summary>
		private void _LoadConfig(ProgressTraitment LoadTraitment)
		{
			ULog log = _GARVAREN_General_Log;
			using (log.DoAndLog("Rechargement de la configuration des sites GARVAREN"))
			{
				log.DoStep("Attente base");
				IDbConnection connection = ParentDaemon.SqlPool.GetConnection(LoadTraitment);
				try
				{
					log.DoStep("Chargement");
					List<garvarenSite> newSites = new List<garvarenSite>();
					// Selects only sites that have a non-empty domain, are not quarantined and
					// have site_type 1. Columns are read by position, so their order must match
					// the GetXxx indexes below.
					SQLDirectReader sitesReader = new SQLDirectReader(connection, "SELECT s.no_si_site, s.main_domain_name, s.auth_id, s.garvaren_sync, s.no_magasin, s.stock_method, s.stock_differe, m.no_monnaies, m.no_pays, s.libelle, s.no_profil FROM si_site AS s LEFT JOIN magasin AS m ON (m.no_magasin = s.no_magasin) WHERE s.main_domain_name <> '' AND s.quarantaine = 0 AND s.site_type = 1");
					sitesReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
					{
						while (SqlDataResult.DataReader.Read())
						{
							garvarenSite newSite = new garvarenSite(ParentDaemon);
							newSite.NoSiSite = SqlDataResult.DataReader.GetString(0);
							newSite.SiteName = SqlDataResult.DataReader.GetString(1);
							newSite.InternalName = SqlDataResult.DataReader.GetString(9);
							newSite.URL = SqlDataResult.DataReader.GetString(1);
							if (!newSite.URL.StartsWith("http://") && !newSite.URL.StartsWith("https://"))
							{
								newSite.URL = "http://" + newSite.URL;
							}
							if (!newSite.URL.EndsWith("/"))
							{
								newSite.URL += "/";
							}
							newSite.URL += "core/io/";
							newSite.P2S_Log = ParentDaemon.Logs.CreateLogOperation($"garvaren p>s ({newSite.InternalName})");
							newSite.AuthID = SqlDataResult.DataReader.GetString(2);
							// A site whose auth id is shorter than 16 characters is logged as an
							// error and left out of newSites. The 16 matches the key length taken
							// from it further down.
							if (newSite.AuthID.Length >= 16)
							{
								newSite.POP = new garvarenPopFromServer(ParentDaemon, newSite);
								newSite.SyncStep = SqlDataResult.DataReader.GetInt32(3);
								newSite.NoMagasin = SqlDataResult.DataReader.GetString(4);
								newSite.StockMethod = (sydaZo.Parametrage.StockMethod)SqlDataResult.DataReader.GetInt32(5);
								newSite.StockDiffere = SqlDataResult.DataReader.GetInt32(6);
								newSite.NoMonnaie = SqlDataResult.DataReader.GetString(7);
								newSite.NoPays = SqlDataResult.DataReader.GetString(8);
								newSite.NoProfil = SqlDataResult.DataReader.GetInt64(10);
								// Each site gets a fresh status per pusher, indexed by pusher ID
								// and also grouped by table name. Several pushers can share a
								// table, so the table entry holds a list and _Invalidate marks all
								// of them.
								foreach (garvarenPushers.garvarenPusher pusher in _Pushers)
								{
									garvarenSiteStatus status = new garvarenSiteStatus();
									newSite.StatusByPusherId.Add(pusher.ID, status);
									if (!newSite._StatusByTableName.ContainsKey(pusher.TableName))
									{
										newSite._StatusByTableName.Add(pusher.TableName, new List<garvarenSiteStatus>());
									}
									newSite._StatusByTableName[pusher.TableName].Add(status);
								}
								newSites.Add(newSite);
							}
							else
							{
								newSite.P2S_Log.Error("Aucune clé d'identification valide n'a été fournie pour le site {0}, il ne sera pas connecté", newSite.SiteName);
							}
						}
					};
					// The counter is read before the query runs. If an si_site invalidation
					// arrives during the load, _ConfigFlushed ends up behind _ConfigFlush, and the
					// next loop iteration loads again.
					int ConfigFlushConnectionBegin = _ConfigFlush;
					sitesReader.Execute(LoadTraitment);
					foreach (garvarenSite current in newSites)
					{
						current.URL = new HttpClient().TestsRedirections(current.URL);
						// The AES provider is set up here only when the final URL is plain http.
						// It uses CBC with a 16-byte key taken from AuthID.
						if (current.URL.StartsWith("http://"))
						{
							current.AESProvider = Rijndael.Create();
							current.AESProvider.Mode = CipherMode.CBC;
							current.AESProvider.Key = current.ExtractBytes(current.AuthID, 16);
						}
						StringBuilder no_mags = new StringBuilder();
						new SQLDirectReader(connection, "SELECT sim.no_magasin FROM si_magasin AS sim LEFT JOIN magasin AS m ON (m.no_magasin = sim.no_magasin) WHERE sim.no_magasin IS NOT NULL AND sim.published > 0 AND m.quarantaine = 0 AND sim.no_si_site = '" + current.NoSiSite.Replace("'", "''") + "'").OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
						{
							while (result.DataReader.Read())
							{
								if (no_mags.Length > 0)
								{
									no_mags.Append(", ");
								}
								no_mags.Append(result.DataReader.GetString(0));
							}
						}).Execute(LoadTraitment);
						current.NoMagasins = no_mags.ToString();
						// With no published store the list becomes the literal text null rather
						// than an empty string.
						if (current.NoMagasins == "")
						{
							current.NoMagasins = "null";
						}
						string query = "";
						// The stock method picks which stores feed the stock and price lists.
						// OnlyInternetMag runs no query: all three lists become the site's own
						// store and the deferred list stays empty.
						switch (current.StockMethod)
						{
						case sydaZo.Parametrage.StockMethod.All:
						case sydaZo.Parametrage.StockMethod.DoNotHandle:
							query = $"SELECT m.no_magasin, m.no_monnaies = {current.NoMonnaie} FROM magasin AS m WHERE m.quarantaine = 0";
							break;
						case sydaZo.Parametrage.StockMethod.OnlyInternetMag:
							current.NoMagasinsStockImm = current.NoMagasin;
							current.NoMagasinsStockDiff = "";
							current.NoMagasinsPV = current.NoMagasin;
							break;
						case sydaZo.Parametrage.StockMethod.OnlyNotPublished:
							query = string.Format("SELECT m.no_magasin, m.no_monnaies = {0} FROM magasin AS m LEFT JOIN si_magasin AS si ON (si.no_magasin = m.no_magasin AND si.no_si_site = {1}) WHERE m.quarantaine = 0 AND (si.published = 0 OR si.published IS NULL)", current.NoMonnaie, current.NoSiSite);
							break;
						case sydaZo.Parametrage.StockMethod.OnlyPublished:
							query = string.Format("SELECT m.no_magasin, m.no_monnaies = {0} FROM magasin AS m LEFT JOIN si_magasin AS si ON (si.no_magasin = m.no_magasin AND si.no_si_site = {1}) WHERE m.quarantaine = 0 AND si.published IS NOT NULL AND si.published > 0", current.NoMonnaie, current.NoSiSite);
							break;
						}
						if (query != "")
						{
							SQLDirectReader storesReader = new SQLDirectReader(connection, query);
							// Column 1 is the result of comparing the store currency with the site
							// currency. When StockDiffere is 0, every store goes to the immediate
							// list. Otherwise only the site's own store does, and the others go to
							// the deferred list. For example, with site store 5, stores 5 and 7
							// and StockDiffere 1, the immediate list is ", 5" and the deferred
							// list is ", 7" before trimming.
							storesReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
							{
								while (SqlDataResult.DataReader.Read())
								{
									if (current.StockDiffere == 0)
									{
										current.NoMagasinsStockImm = current.NoMagasinsStockImm + ", " + SqlDataResult.DataReader.GetString(0);
									}
									else if (SqlDataResult.DataReader.GetString(0) == current.NoMagasin)
									{
										current.NoMagasinsStockImm = current.NoMagasinsStockImm + ", " + SqlDataResult.DataReader.GetString(0);
									}
									else
									{
										current.NoMagasinsStockDiff = current.NoMagasinsStockDiff + ", " + SqlDataResult.DataReader.GetString(0);
									}
									if (SqlDataResult.DataReader.GetInt64(1) > 0L)
									{
										current.NoMagasinsPV = current.NoMagasinsPV + ", " + SqlDataResult.DataReader.GetString(0);
									}
								}
							};
							storesReader.Execute(LoadTraitment);
						}
						// Empty lists fall back to "0", or to the site's own store for the price
						// list. The leading ", " added by the reader above is then removed, so ",
						// 5" becomes "5".
						if (current.NoMagasinsStockDiff == "")
						{
							current.NoMagasinsStockDiff = "0";
						}
						if (current.NoMagasinsStockImm == "")
						{
							current.NoMagasinsStockImm = "0";
						}
						if (current.NoMagasinsPV == "")
						{
							current.NoMagasinsPV = current.NoMagasin;
						}
						if (current.NoMagasinsPV.StartsWith(", "))
						{
							current.NoMagasinsPV = current.NoMagasinsPV.Substring(2);
						}
						if (current.NoMagasinsStockImm.StartsWith(", "))
						{
							current.NoMagasinsStockImm = current.NoMagasinsStockImm.Substring(2);
						}
						if (current.NoMagasinsStockDiff.StartsWith(", "))
						{
							current.NoMagasinsStockDiff = current.NoMagasinsStockDiff.Substring(2);
						}
					}
					if (_Config != null)
					{
						foreach (garvarenSite oldSite in _Config)
						{
							if (oldSite.POP != null)
							{
								oldSite.POP.Stop();
							}
						}
					}
					_Config = newSites.ToArray();
					// Records the generation captured before the read, not the current counter
					// value.
					_ConfigFlushed = ConfigFlushConnectionBegin;
					foreach (garvarenSite loadedSite in _Config)
					{
						if (loadedSite.POP != null)
						{
							loadedSite.POP.Start();
						}
					}
				}
				finally
				{
					ParentDaemon.SqlPool.Delock(connection);
				}
			}
		}

		/// <summary>
		/// When Loop is true, the table first spreads to dependent tables. Calls made with Loop
		/// false only mark the named table. For example, modele leads to critmod, then article,
		/// then artmag, and each of these marks its own statuses. The photo group invalidates its
		/// three tables and critmod without going further.
		/// </summary>
		private void _Invalidate(string Table, bool Loop)
		{
			garvarenSite[] config = _Config;
			if (config == null)
			{
				return;
			}
			if (Loop)
			{
				switch (Table)
				{
				case "photo":
				case "sequencephoto":
				case "listesequencephoto":
					_Invalidate("photo", Loop: false);
					_Invalidate("sequencephoto", Loop: false);
					_Invalidate("listesequencephoto", Loop: false);
					_Invalidate("critmod", Loop: false);
					break;
				case "soldeentete":
					_Invalidate("soldemagasin", Loop);
					_Invalidate("soldeprix", Loop);
					break;
				case "si_transporteur":
					_Invalidate("si_grille_fports", Loop);
					break;
				case "si_grille_fports":
					_Invalidate("si_det_fports", Loop);
					break;
				case "ligvte":
					_Invalidate("article", Loop);
					_Invalidate("si_entcdecli", Loop);
					break;
				case "critmod":
					_Invalidate("article", Loop);
					break;
				case "modele":
					_Invalidate("critmod", Loop);
					break;
				case "marque":
				case "categorie1":
				case "categorie2":
				case "categorie3":
				case "categorie4":
				case "rayon":
				case "famille":
				case "sous_famille":
				case "theme":
				case "si_marque":
				case "si_categorie1":
				case "si_categorie2":
				case "si_categorie3":
				case "si_categorie4":
				case "si_rayon":
				case "si_famille":
				case "si_sous_famille":
				case "si_theme":
					_Invalidate("si_alias_redirection", Loop: false);
					break;
				case "membre":
					_Invalidate("carte", Loop);
					break;
				case "si_detcdecli":
				case "si_entcdecli":
					_Invalidate("article", Loop: false);
					break;
				case "si_ligcdecli":
					_Invalidate("si_entcdecli", Loop: false);
					break;
				case "article":
					_Invalidate("artmag", Loop: false);
					break;
				}
			}
			// For a site with no status for the table, a name starting with si_ falls back to the
			// same name without that prefix. For example, si_article would mark the article
			// statuses.
			foreach (garvarenSite site in config)
			{
				if (site._StatusByTableName.ContainsKey(Table))
				{
					foreach (garvarenSiteStatus item in site._StatusByTableName[Table])
					{
						item.Invalidate();
					}
				}
				else if (Table.StartsWith("si_"))
				{
					_Invalidate(Table.Substring(3), Loop);
				}
			}
		}

		/// <summary>
		/// An si_site change moves the settings generation and dirties every status. Any other
		/// table runs the cascade. Both paths wake the thread.
		/// </summary>
		public void Invalidate(string Table)
		{
			if (Table == "si_site")
			{
				_ConfigFlush++;
				Invalidate();
			}
			else
			{
				_Invalidate(Table, Loop: true);
				_ThreadSignaling.Set();
			}
		}

		/// <summary>
		/// Marks every pusher status of every loaded site and wakes the thread. Before the first
		/// load there is nothing to mark, but the thread is still woken.
		/// </summary>
		public void Invalidate()
		{
			garvarenSite[] config = _Config;
			if (config != null)
			{
				foreach (garvarenSite site in config)
				{
					foreach (garvarenSiteStatus value in site.StatusByPusherId.Values)
					{
						value.Invalidate();
					}
				}
			}
			_ThreadSignaling.Set();
		}

		/// <summary>
		/// The next thread iteration reloads settings. A _Push already running throws
		/// ResetException on its next attempt, because the counters no longer match.
		/// </summary>
		public void InvalidateConfig()
		{
			_ConfigFlush++;
			_ThreadSignaling.Set();
		}

		/// <summary>
		/// Calling this again while started does nothing. Dirtying every status and moving the
		/// settings generation first ensures that the first pass loads the sites and scans every
		/// pusher.
		/// </summary>
		public void Start()
		{
			lock (_StartStopSync)
			{
				if (!_Started)
				{
					_Started = true;
					Invalidate();
					InvalidateConfig();
					(_PushThread = new System.Threading.Thread(_PushThreadProc)).Name = "GARVAREN P->S";
					_PushThread.Start();
				}
			}
		}

		/// <summary>
		/// Clears the flag and wakes the thread so the idle wait ends, then stops every POP. Join
		/// then blocks until the thread leaves its loop, which can take until the current pass or
		/// its 30-second error pause finishes. The thread never takes _StartStopSync, so joining
		/// while holding the lock cannot block it.
		/// </summary>
		public void Stop()
		{
			lock (_StartStopSync)
			{
				_Started = false;
				_ThreadSignaling.Set();
				if (_Config != null)
				{
					foreach (garvarenSite site in _Config)
					{
						if (site.POP != null)
						{
							site.POP.Stop();
						}
					}
				}
				_PushThread?.Join();
				_PushThread = null;
			}
		}

		public void InvalidateSqlBase()
		{
			Invalidate();
			InvalidateConfig();
		}

		/// <summary>
		/// Sends prepareFullPush with the sync type as the method parameter. Any reply other than
		/// OK throws PushException with the reply code and body.
		/// </summary>
		private void PrepareSyncing(ProgressTraitment PrepareTraitment, garvarenSite Site, int TypeSync)
		{
			string ErrCode = "";
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", TypeSync.ToString());
			string result = Site.SendToSite(PrepareTraitment, "prepareFullPush", parameters, out ErrCode);
			if (result != "OK")
			{
				throw new PushException(result, ErrCode);
			}
		}

		private void FinishSyncing(ProgressTraitment FinishTraitment, garvarenSite Site)
		{
			string ErrCode = "";
			string result = Site.SendToSite(FinishTraitment, "finishFullPush", null, out ErrCode);
			if (result != "OK")
			{
				throw new PushException(result, ErrCode);
			}
		}

		/// <summary>
		/// A successful reply body holds one line per pusher in the form id:revision. Every status
		/// is first reset to an empty revision, so pushers missing from the reply start from
		/// scratch. Lines without a colon, lines where the colon is the first character, and
		/// unknown ids are ignored. For example, the line X:R sets pusher X to new
		/// garvarenRevision("R").
		/// </summary>
		private void LoadRevisions(ProgressTraitment LoadTraitment, garvarenSite Site)
		{
			using (Site.P2S_Log.Do("Chargement des révisions"))
			{
				string ErrCode = "";
				string result = Site.SendToSite(LoadTraitment, "revisionsList", null, out ErrCode);
				if (result == "OK")
				{
					foreach (garvarenSiteStatus value in Site.StatusByPusherId.Values)
					{
						value.siteRevision = garvarenRevision.Empty;
					}
					string[] lines = ErrCode.Split('\n');
					foreach (string line in lines)
					{
						int separator = line.IndexOf(':');
						if (separator > 0)
						{
							string pusherId = line.Substring(0, separator);
							if (Site.StatusByPusherId.ContainsKey(pusherId))
							{
								Site.StatusByPusherId[pusherId].siteRevision = new garvarenRevision(line.Substring(separator + 1));
							}
						}
					}
					// The flag is cleared only after a successful reply. On failure it stays set,
					// so the next pusher loop tries the reload again.
					Site.ReloadRevisions = false;
				}
				else
				{
					throw new PushException(result, ErrCode);
				}
			}
		}

		/// <summary>
		/// Sends the keys one per line under the pusher's garvarenName. It returns the trimmed,
		/// non-empty lines of the reply body, or throws PushException for any reply other than OK.
		/// </summary>
		private string[] _Check(ProgressTraitment CheckTraitment, garvarenSite Site, garvarenPushers.garvarenPusher Pusher, IEnumerable<string> Keys)
		{
			NameValueCollection parameters = new NameValueCollection();
			StringBuilder data = new StringBuilder();
			foreach (string Key in Keys)
			{
				data.AppendLine(Key);
			}
			parameters.Add("name", Pusher.garvarenName);
			parameters.Add("data", data.ToString());
			string ErrCode = "";
			string result = Site.SendToSite(CheckTraitment, "check", parameters, out ErrCode);
			if (result == "OK")
			{
				List<string> list = new List<string>();
				string[] lines = ErrCode.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i].Trim();
					if (line != "")
					{
						list.Add(line);
					}
				}
				return list.ToArray();
			}
			throw new PushException(result, ErrCode);
		}

		/// <summary>
		/// Sends one message and repeats until the site answers OK. Before each attempt it checks
		/// for cancellation and throws ResetException if the settings were replaced, so a message
		/// is never sent after the site list has changed.
		/// </summary>
		private void _Push(ProgressTraitment PushTraitment, garvarenSite Site, PushMessage Message)
		{
			ULog log = Site.P2S_Log;
			while (true)
			{
				PushTraitment.CancelCheck();
				if (_Config == null || _ConfigFlush != _ConfigFlushed)
				{
					throw new ResetException();
				}
				NameValueCollection parameters = new NameValueCollection();
				int opt = Message.Opt;
				// The opt parameter is sent only when it is positive.
				if (opt > 0)
				{
					parameters.Add("opt", opt.ToString());
				}
				parameters.Add("data", Message.Encode());
				string ErrCode = "";
				string result = Site.SendToSite(PushTraitment, "push", parameters, out ErrCode);
				switch (result)
				{
				case "OK":
					return;
				// A KOK reply body contains groups in the form (table:ids). Ids are split on
				// commas and spaces, trimmed and de-duplicated per table. A table name that no
				// pusher knows throws a plain Exception, which ends this site's pass.
				case "KOK":
				{
					using (log.Do("Recherche données spécifiques"))
					{
						Dictionary<string, Dictionary<string, bool>> idsByTable = new Dictionary<string, Dictionary<string, bool>>();
						Dictionary<garvarenPushers.garvarenPusher, List<string[]>> batchesByPusher = new Dictionary<garvarenPushers.garvarenPusher, List<string[]>>();
						Regex regex = new Regex("\\((?<tbl>[a-z0-9_]+):(?<id>[0-9,]+)\\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
						foreach (Match match in regex.Matches(ErrCode))
						{
							string key = match.Groups["tbl"].Value.ToLower();
							if (!idsByTable.ContainsKey(key))
							{
								if (!_PushersByGARVARENName.ContainsKey(key))
								{
									throw new Exception(LoadResources.LoadPack.StringFormat("Le site demande une donnée de type inconnue ({0}) !", key));
								}
								idsByTable.Add(key, new Dictionary<string, bool>());
								batchesByPusher.Add(_PushersByGARVARENName[key], new List<string[]>());
							}
							string[] rawIds = match.Groups["id"].Value.Split(new char[2]
							{
								',',
								' '
							});
							foreach (string rawId in rawIds)
							{
								string id = rawId.Trim();
								if (id != "")
								{
									Dictionary<string, bool> ids = idsByTable[key];
									if (!ids.ContainsKey(id))
									{
										ids.Add(id, value: true);
									}
								}
							}
						}
						ErrCode = "";
						// Ids are cut into batches of the pusher's LimitTip. For example, a
						// LimitTip of 100 and 250 ids give batches of 100, 100 and 50. A LimitTip
						// of zero or less gives batches of one id each.
						foreach (KeyValuePair<string, Dictionary<string, bool>> table in idsByTable)
						{
							garvarenPushers.garvarenPusher pusher = _PushersByGARVARENName[table.Key];
							int count = 0;
							List<string> batch = new List<string>();
							List<string[]> batches = batchesByPusher[pusher];
							foreach (string id in table.Value.Keys)
							{
								batch.Add(id);
								count++;
								if (count >= pusher.LimitTip)
								{
									batches.Add(batch.ToArray());
									batch = new List<string>();
									count = 0;
								}
							}
							if (count > 0)
							{
								batches.Add(batch.ToArray());
							}
						}
						idsByTable = null;
						foreach (KeyValuePair<garvarenPushers.garvarenPusher, List<string[]>> entry in batchesByPusher)
						{
							foreach (string[] batchIds in entry.Value)
							{
								garvarenPushers.garvarenPusher batchPusher = entry.Key;
								// Each batch gets a new message, built inside its own context,
								// which is disposed before sending. The batch is then pushed
								// recursively, so a KOK reply to the extra data is handled the
								// same way.
								PushMessage pushMessage = PushMessage.AutoCreate(Site, batchPusher.TableName);
								log.DoStep("Attente base");
								using (ContexteReplicateur Contexte = ParentDaemon.CreateContext(PushTraitment))
								{
									log.DoStep("Construction réponse (table {0})", batchPusher.TableName);
									batchPusher.CompletePushMessageWithIds(Contexte, pushMessage, Site, batchIds);
								}
								log.DoStep("Envoi");
								// The log shows at most 21 ids. The 22nd iteration appends ", ..."
								// and stops.
								StringBuilder shownIds = new StringBuilder();
								int shown = 0;
								foreach (string str in batchIds)
								{
									if (shown > 0)
									{
										shownIds.Append(", ");
									}
									if (shown > 20)
									{
										shownIds.Append("...");
										break;
									}
									shownIds.Append(str);
									shown++;
								}
								// The compression ratio is 1 minus transport length over content
								// length. For example, 250 transport bytes for 1000 content bytes
								// gives 0.75, shown as 75%. An empty content length keeps the
								// ratio at 0.
								double compression = 0.0;
								pushMessage.Encode();
								if (pushMessage.ContentLength != 0)
								{
									compression = 1.0 - (double)pushMessage.TransportLength / pushMessage.ContentLength;
								}
								using (log.DoAndLog("Envoi complémentaire de {0} {1} : [{2}] ({3}, {4:p0})", batchIds.Length, batchPusher.HumanName.ToLower(), shownIds, LoadResources.LoadPack.FormatSize(true, pushMessage.TransportLength), compression))
								{
									Site.InformTA(PushTraitment, batchPusher, pushMessage.TransportLength);
									_Push(PushTraitment, Site, pushMessage);
								}
							}
						}
						// Leaves the switch, not the loop. The original message is sent again
						// after the requested data, and only an OK reply for it returns.
						break;
					}
				}
				default:
					throw new PushException(result, ErrCode);
				}
			}
		}

		/// <summary>
		/// Handles sync steps 10 to 19. It asks the site to prepare a full push, then stores step
		/// 20 plus the type in memory and in si_site.garvaren_sync. For example, step 11 gives type
		/// 1 and step 21, and _PushWork then runs _PrepareSync in the same pass. ReloadRevisions
		/// makes the first pusher reload revisions from the site.
		/// </summary>
		private void _StartSync(garvarenSite Site, int TypeSync)
		{
			ULog log = Site.P2S_Log;
			using (log.DoAndLog("Démarrage de la synchronisation du site {0}", Site.SiteName))
			{
				ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", $"({Site.SiteName}) START_PUSH Synchronisation totale (0)", SessionType.SessionSQLNotification);
				log.DoStep("Commande au site");
				PrepareSyncing(_PushTraitment, Site, TypeSync);
				Site.SyncStep = 20 + TypeSync;
				log.DoStep("Attente connexion");
				IDbConnection connection = ParentDaemon.SqlPool.GetConnection(_PushTraitment);
				try
				{
					log.DoStep("Marquage");
					new Operation(new RepJob(new InstructionUpdate("si_site", new Field[] { new Field("garvaren_sync", (20 + TypeSync).ToString()) }, Site.NoSiSite))).TraitementOperation(_PushTraitment, ParentDaemon.CreateEnvironment(), connection);
				}
				finally
				{
					ParentDaemon.SqlPool.Delock(connection);
				}
				Site.ReloadRevisions = true;
			}
		}

		/// <summary>
		/// Handles sync steps 20 to 29. It stores step 30 plus the type, so the finish step runs
		/// after the pushers in this same pass. It flags every loaded site, not only this one, to
		/// reload revisions.
		/// </summary>
		private void _PrepareSync(garvarenSite Site, int TypeSync)
		{
			ULog log = Site.P2S_Log;
			using (log.DoAndLog("Préparation de la synchronisation du site {0}", Site.SiteName))
			{
				string syncLabel = "";
				switch (TypeSync)
				{
				case 0:
					syncLabel = "Prépa sync. totale";
					break;
				case 1:
					syncLabel = "Prépa sync. données";
					break;
				default:
					syncLabel = "Synchronisation";
					break;
				}
				ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", $"({Site.SiteName}) START_PUSH {LoadResources.LoadPack.Translate(syncLabel)} (0)", SessionType.SessionSQLNotification);
				log.DoStep("Attente connexion");
				IDbConnection connection = ParentDaemon.SqlPool.GetConnection(_PushTraitment);
				try
				{
					Site.SyncStep = 30 + TypeSync;
					log.DoStep("Marquage");
					new Operation(new RepJob(new InstructionUpdate("si_site", new Field[] { new Field("garvaren_sync", (30 + TypeSync).ToString()) }, Site.NoSiSite))).TraitementOperation(_PushTraitment, ParentDaemon.CreateEnvironment(), connection);
				}
				finally
				{
					ParentDaemon.SqlPool.Delock(connection);
				}
				foreach (garvarenSite site in _Config)
				{
					site.ReloadRevisions = true;
				}
			}
		}

		/// <summary>
		/// When revisions are stale, it reloads them from the site and dirties every status. It
		/// then throws ResetException so the whole pass restarts against the new revisions.
		/// </summary>
		private void _ExitIfMustReload(garvarenSite Site, garvarenPushers.garvarenPusher Pusher)
		{
			if (Site.ReloadRevisions)
			{
				LoadRevisions(_PushTraitment, Site);
				Invalidate();
				throw new ResetException();
			}
		}

		/// <summary>
		/// Returns true for any non-null message. The message is sent only when its encoded content
		/// is non-empty. The pusher's revision still advances to the message's revision whenever
		/// that revision is non-empty, even if nothing was sent. STOP_PUSH is notified after every
		/// send attempt, even a failed one.
		/// </summary>
		private bool _SendMessage(garvarenSite site, garvarenPushers.garvarenPusher pusher, PushMessage message)
		{
			ULog log = site.P2S_Log;
			if (message != null)
			{
				message.Encode();
				double compression = 0.0;
				if (message.ContentLength != 0)
				{
					compression = 1.0 - (double)message.TransportLength / message.ContentLength;
					LogProcess logProcess = log.DoAndLog("Envoi des {0} [modifs -> {1}] ({2}, {3:p0})", pusher.HumanName.ToLower(), message.CurrentRevision.ToString(), LoadResources.LoadPack.FormatSize(true, message.TransportLength), compression);
					try
					{
						site.InformTA(_PushTraitment, pusher, message.TransportLength);
						_Push(_PushTraitment, site, message);
					}
					finally
					{
						ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "(" + site.SiteName + ") STOP_PUSH", SessionType.SessionSQLNotification);
						logProcess?.Dispose();
					}
				}
				if (!message.CurrentRevision.IsEmpty)
				{
					site.StatusByPusherId[pusher.ID].siteRevision = message.CurrentRevision;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sites that are still inside their 30-second error pause are skipped in this pass.
		/// </summary>
		private void _PushWork(garvarenSite[] sites)
		{
			foreach (garvarenSite site in sites)
			{
				ULog log = site.P2S_Log;
				try
				{
					if (DateTime.Now < site.DontSendBefore)
					{
						continue;
					}
					bool retry;
					do
					{
						retry = false;
						using (log.Do("Polaris -> {0}", site.SiteName))
						{
							try
							{
								// SyncStep is a small state machine. 10 to 19 starts a sync, 20 to
								// 29 prepares it, 30 to 39 finishes it after all pushers have run,
								// and 0 is normal change tracking.
								if (site.SyncStep >= 10 && site.SyncStep < 20)
								{
									_StartSync(site, site.SyncStep - 10);
								}
								if (site.SyncStep >= 20 && site.SyncStep < 30)
								{
									_PrepareSync(site, site.SyncStep - 20);
								}
								foreach (garvarenPushers.garvarenPusher pusher in _Pushers)
								{
									bool hasData = true;
									garvarenSiteStatus status = site.StatusByPusherId[pusher.ID];
									long ticksToDo = site.StatusByPusherId[pusher.ID].TicksToDo;
									// A pusher keeps producing messages while its status needs a
									// scan and the last call returned data. A call that returns no
									// data ends the loop.
									while (site.StatusByPusherId[pusher.ID].NeedScan && hasData)
									{
										using (LogProcess logProcess = log.Do("Propagation des {0}", LoadResources.LoadPack.Translate(pusher.HumanName).ToLower()))
										{
											_ExitIfMustReload(site, pusher);
											PushMessage pushMessage = PushMessage.AutoCreate(site, pusher.TableName);
											log.DoStep("Construction message");
											using (ContexteReplicateur Contexte = ParentDaemon.CreateContext(_PushTraitment))
											{
												hasData = pusher.CompletePushMessageWithRev(Contexte, pushMessage, site, status.siteRevision);
											}
											if (hasData)
											{
												_SendMessage(site, pusher, pushMessage);
											}
										}
									}
									// Stores the TicksToDo value read before the scan began.
									site.StatusByPusherId[pusher.ID].TicksDone = ticksToDo;
								}
								// Finishing tells the site to clean up, then resets the step to 0
								// in memory and in si_site.
								if (site.SyncStep >= 30 && site.SyncStep < 40)
								{
									using (LogProcess logProcess = log.DoAndLog("Fin de la synchronisation et nettoyage du site {0}", site.SiteName))
									{
										log.DoStep("Nettoyage site");
										FinishSyncing(_PushTraitment, site);
										site.SyncStep = 0;
										log.DoStep("Attente connexion");
										IDbConnection connection = ParentDaemon.SqlPool.GetConnection(_PushTraitment);
										try
										{
											log.DoStep("Marquage");
											new Operation(new RepJob(new InstructionUpdate("si_site", new Field[] { new Field("garvaren_sync", "0") }, site.NoSiSite))).TraitementOperation(_PushTraitment, ParentDaemon.CreateEnvironment(), connection);
										}
										finally
										{
											ParentDaemon.SqlPool.Delock(connection);
										}
									}
								}
							}
							catch (ResetException)
							{
								throw;
							}
							catch (RetryException ex)
							{
								log.Info(ex.Reason);
								// Runs the same site again only while the service is started, so
								// Stop ends the retry loop.
								retry = _Started;
							}
							catch (PushException ex)
							{
								site.DontSendBefore = DateTime.Now.AddSeconds(30.0);
								ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "(" + site.SiteName + ") ERROR: [POP] " + ex.ErrStr, SessionType.SessionSQLNotification);
								if (ex.ErrStr.Contains(" IS CLOSED "))
								{
									log.Warning("La réplication de Polaris vers {0} est provisoirement fermée ! ({1})", site.SiteName, ex.ErrStr);
								}
								else
								{
									throw;
								}
							}
							catch (Exception ex)
							{
								site.DontSendBefore = DateTime.Now.AddSeconds(30.0);
								ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "(" + site.SiteName + ") ERROR: [POP] " + ex.Message, SessionType.SessionSQLNotification);
								throw;
							}
						}
					}
					while (retry);
				}
				catch (ResetException)
				{
					throw;
				}
				catch (CancelException)
				{
					throw;
				}
				catch (Exception e)
				{
					log.Error(e);
				}
			}
		}

		/// <summary>
		/// Each iteration reloads settings if the generation has moved, runs a pass over every
		/// site, then waits up to 60 seconds or until it is signaled. A reset or cancel caught in
		/// the inner block skips the wait and loops at once. After a cancel, the next CancelCheck
		/// throws to the outermost catch and the thread ends.
		/// </summary>
		private void _PushThreadProc()
		{
			ULog log = _GARVAREN_General_Log;
			using (log.DoAndLog("Démarrage de la propagation Service -> Site(s)"))
			{
				try
				{
					while (_Started)
					{
						_PushTraitment.CancelCheck();
						garvarenSite site = null;
						bool isClosed = false;
						try
						{
							try
							{
								log.DoChange("Propagation Service -> Site(s)");
								if (_Config == null || _ConfigFlush != _ConfigFlushed)
								{
									_LoadConfig(_PushTraitment);
								}
								_PushWork(_Config);
								log.DoChange("Attente");
								_ThreadSignaling.WaitOne(60000, exitContext: false);
							}
							catch (ResetException)
							{
							}
							catch (CancelException)
							{
							}
							catch (PushException ex)
							{
								// A closure reply sets isClosed so that the outer handler logs a
								// warning instead of an error. The exception is then wrapped and
								// rethrown.
								if (ex.ErrStr.Contains(" IS CLOSED "))
								{
									isClosed = true;
								}
								log.DoChange("{0}/{1} : Attente avant réessai", ex.ErrCode, ex.ErrStr);
								if (site != null)
								{
									ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "(" + site.SiteName + ") ERROR: [POP] " + ex.ErrStr, SessionType.SessionSQLNotification);
									if (ex.ErrStr == "BAD DECODE")
									{
										site.SignExportKey = "";
									}
									throw new Exception(LoadResources.LoadPack.StringFormat("Erreur à la réception des données provenant de l'GARVAREN {0}", site.SiteName), ex);
								}
								ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "() ERROR: [POP] " + ex.ErrStr, SessionType.SessionSQLNotification);
								throw new Exception(LoadResources.LoadPack.Translate("Erreur à la réception des données GARVAREN"), ex);
							}
							catch (Exception ex)
							{
								log.DoChange("Attente avant réessai");
								if (site != null)
								{
									ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "(" + site.SiteName + ") ERROR: [POP] " + ex.Message, SessionType.SessionSQLNotification);
									throw new Exception(LoadResources.LoadPack.StringFormat("Erreur à la réception des données provenant de l'GARVAREN {0}", site.SiteName), ex);
								}
								ParentDaemon.Notify(_PushTraitment, "IPSNOTICE", "() ERROR: [POP] " + ex.Message, SessionType.SessionSQLNotification);
								throw new Exception(LoadResources.LoadPack.Translate("Erreur à la réception des données GARVAREN"), ex);
							}
						}
						catch (Exception e)
						{
							if (isClosed)
							{
								log.Warning(e);
							}
							else
							{
								log.Error(e);
							}
							// Any error that reaches here is logged, then the thread sleeps 30
							// seconds. The sleep can be cut short by cancellation. After it, the
							// while condition is checked again.
							_PushTraitment.CancelableSleep(30000);
						}
					}
				}
				catch (CancelException)
				{
				}
				catch (Exception e)
				{
					log.Error(e);
				}
			}
		}
	}
}
