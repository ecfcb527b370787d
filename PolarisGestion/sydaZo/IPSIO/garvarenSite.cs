/*
 * Connects the replication daemon to a remote web site over HTTP. garvarenSite holds one site's
 * settings, signing keys and a reusable web client, and sends signed POST commands whose first
 * reply line is a status code. garvarenPopFromServer runs a background thread that polls the site
 * with a signed pop request, imports the SOAP requests in the reply through a replicator context,
 * then sends a signed confirm with the returned tag. Both directions sign through
 * ComputeSignature, so a NEW CHALLENGE reply that replaces a key changes the next token. Static
 * helpers copy per-site rows between two sites and build a zipped URL list for another site
 * configuration.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Threading;

using TemplateObjet;
using RepCommon.Utilitaires;
using NetworkLayer.Comm;
using System.Collections.Specialized;
using NetworkLayer.Utilitaires;
using System.Collections.Generic;

using RepGestionBase;
using RepGestionSQL;
using logger;

using LoadResources;
using sydaZo.Importation.Requests;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.Http;
using RepCommon;
using RepGestionBase.Replication;

namespace sydaZo.IPSIO
{
	/// <summary>
	/// Per-site state for the push side: connection settings, the two signing keys, a web client
	/// renewed every two hours, and a per-pusher cache of generated queries.
	/// </summary>
	[Obsolete]
	public class garvarenSite
	{
		public int SyncStep;
		/// <summary>
		/// Raised again by SendToSite when the site answers RELOAD.
		/// </summary>
		public bool ReloadRevisions = true;
		public long NoProfil;
		public string SiteName = "";
		public string InternalName = "";
		public string URL = "";
		public string NoSiSite = "";
		public string NoMagasin = "";
		public string NoPays = "";
		public string NoMagasins = "";
		public string NoMagasinsStockImm = "";
		public string NoMagasinsStockDiff = "";
        public string NoMagasinsPV = "";
		public string NoMonnaie = "";
		public sydaZo.Parametrage.StockMethod StockMethod;
		public int StockDiffere;
        private ReplicationDaemon Daemon;

		/// <summary>
		/// Key mixed into push-side signatures; ChangeExportKey also derives the AES IV from it.
		/// </summary>
		public string SignExportKey = "";
		/// <summary>
		/// Key mixed into the pop and confirm signatures of garvarenPopFromServer, replaced when a
		/// pop reply is NEW CHALLENGE.
		/// </summary>
		public string SignImportKey = "";
		/// <summary>
		/// Appended last to every signature input.
		/// </summary>
		public string AuthID = "";

		public logger.ULog P2S_Log;
		public garvarenPopFromServer POP;
		public SymmetricAlgorithm AESProvider;
		
		public CookieAwareWebClient WebClient;
		/// <summary>
		/// Age reference for GetWebClient, which replaces the client once it is older than 7200
		/// seconds.
		/// </summary>
		public DateTime WebClientLastReset = DateTime.Now;
		public DateTime DontSendBefore = DateTime.Now.AddDays(-1);

		public Dictionary<string, garvarenSiteStatus> StatusByPusherId = new Dictionary<string, garvarenSiteStatus>();
		internal Dictionary<string, List<garvarenSiteStatus>> _StatusByTableName = new Dictionary<string, List<garvarenSiteStatus>>();

		DateTime _LastInformTADate = DateTime.Now.AddDays(-1); // Permet INFORM TA à la première image GARVAREN.

		/// <summary>
		/// Maps a pusher ID to one generated query per IPSIOQueryType, indexed by the enum's
		/// integer value; filled lazily by GetPusherQuery and never cleared in this class.
		/// </summary>
		private Dictionary<string, string[]> QueriesCacheByPusherId = new Dictionary<string, string[]>();

        public garvarenSite(ReplicationDaemon Daemon)
        {
            this.Daemon = Daemon;
        }

        /// <summary>
        /// Strips # = + &amp; : % and spaces, then cuts to maxSize characters when maxSize is
        /// positive; for example "Sac 50% #2" becomes "Sac502". A null name gives an empty string.
        /// </summary>
        public static string Sanitize(string originalName, int maxSize = 100)
        {
            if (originalName == null) return "";
            originalName = originalName.Replace("#", "");
            originalName = originalName.Replace("=", "");
            originalName = originalName.Replace("+", "");
            originalName = originalName.Replace("&", "");
            originalName = originalName.Replace(":", "");
            originalName = originalName.Replace("%", "");
            originalName = originalName.Replace(":", "");
            originalName = originalName.Replace(" ", "");
            if (maxSize > 0 && originalName.Length > maxSize)
            {
                originalName = originalName.Substring(0, maxSize);
            }
            return originalName;
        }

        /// <summary>
        /// Copies the per-site descriptive columns of each listed table from site fromId to site
        /// toId without overwriting values the destination already holds, and sends the result to
        /// the replicator as insert-or-update instructions.
        /// </summary>
        public static void CopySite(ContexteMetier ctx, long fromId, long toId)
        {
            using (ctx.Logs.Do("duplication site"))
            {
                // Each entry is "table|column list": the table part names si_table, its no_table
                // key and no_si_table id, and the column list is pasted into both SELECTs.
                foreach (string sTraitements in new string[] {
						"marque|no_sequencephoto, libelle, description, smart_url, description2, summary",
						"magasin|no_sequencephoto, published, libelle, description",
                        "categorie1|no_sequencephoto, libelle, description, smart_url, summary",
                        "categorie2|no_sequencephoto, libelle, description, smart_url, summary",
                        "categorie3|no_sequencephoto, libelle, description, smart_url, summary",
                        "categorie4|no_sequencephoto, libelle, description, smart_url, summary",
                        "niveau1|libelle, description",
						"niveau2|libelle, description",
                        "niveau3|libelle, description",
                        "niveau4|libelle, description",
                        "classification|no_sequencephoto, libelle, description, smart_url, summary, ordre",
                        "theme|no_sequencephoto, libelle, description, smart_url, summary",
                        "modele|libelle,description,home_rating,summary",
                        "critmod|published,libelle,description,flags,summary,'2001-01-01' AS date_first_publish, '2001-01-01' AS new_until"
                                              }
                )
                {
                    string[] vppTableau = sTraitements.Split('|');
                    Dictionary<long, Dictionary<string, string>> dicoDonneesRef = new Dictionary<long, Dictionary<string, string>>();

                    ctx.Logs.DoStep("«{0}»", vppTableau[0]);

                    // Source rows are keyed by no_table. no_si_table is read as NULL so a row with
                    // no destination match is sent without an id. DBNull values are stored as null
                    // and later left out of the fields.
                    ctx.SQLReader(string.Format("SELECT no_{0}, NULL AS no_si_{0}, {1} FROM si_{0} WHERE no_si_site = {2}",
                                                vppTableau[0], vppTableau[1], fromId),
                                    delegate (SQLReaderResult d)
                                    {
                                        Dictionary<string, string> dicoDonneesRow = new Dictionary<string, string>();
                                        for (int i = 0; i < d.DataReader.FieldCount; i++)
                                        {
                                            object o = d.DataReader.GetValue(i);
                                            // Dates go through StringSQL.FormatSQLDateTime and
                                            // everything else through Convert.ToString, so each
                                            // row holds text keyed by column name.
                                            string strValeur = o is DBNull ? null : o is DateTime ? StringSQL.FormatSQLDateTime((DateTime)o) : Convert.ToString(o);
                                            dicoDonneesRow.Add(d.DataReader.GetName(i), strValeur);
                                        }
                                        dicoDonneesRef.Add(d.DataReader.GetInt64(0), dicoDonneesRow);
                                    }
                    );

                    // For each destination row matching a source key, every non-empty destination
                    // value, its own no_si_table included, replaces the copied one, so the update
                    // targets the existing row and keeps its content. bModif records that some
                    // destination column was empty or null where the source differs.
                    ctx.SQLReader(string.Format("SELECT no_{0}, no_si_{0}, {1} FROM si_{0} WHERE no_si_site = {2}",
                                                vppTableau[0], vppTableau[1], toId),
                                    delegate (SQLReaderResult d)
                                    {
                                        if (dicoDonneesRef.ContainsKey(d.DataReader.GetInt64(0)))
                                        {
                                            bool bModif = false;
                                            Dictionary<string, string> dicoDonneesRow = dicoDonneesRef[d.DataReader.GetInt64(0)];

                                            for (int i = 0; i < d.DataReader.FieldCount; i++)
                                            {
                                                string strField = d.DataReader.GetName(i);
                                                string strReadVal = d.DataReader.GetString(i);
                                                if (strReadVal != dicoDonneesRow[strField])
                                                {
                                                    if (strReadVal != null &&
                                                        strReadVal != "")
                                                        dicoDonneesRow[strField] = strReadVal;
                                                    else
                                                        bModif = true;
                                                }
                                            }

                                            // A matching row with nothing to fill is dropped, so
                                            // only new rows and rows with gaps are sent.
                                            if (!bModif) dicoDonneesRef.Remove(d.DataReader.GetInt64(0));

                                        }
                                    }
                    );

                    RepJob jobRep = new RepJob();

                    foreach (KeyValuePair<long, Dictionary<string, string>> pRow in dicoDonneesRef)
                    {
                        Fields fields = new Fields();

                        fields.Add(new Field("no_si_site", toId));
                        foreach (KeyValuePair<string, string> pField in pRow.Value)
                        {
                            if (pField.Value != null)
                                fields.Add(new Field(pField.Key, pField.Value));
                        }


                        // One instruction per remaining row, with no_si_site set to toId and every
                        // non-null column.
                        jobRep.Instructions.Add(new InstInsToUpdate("si_" + vppTableau[0], fields));

                        // Flushes once a job holds 101 instructions; the remainder is sent after
                        // the loop.
                        if (jobRep.Instructions.Count > 100)
                        {
                            ctx.SendToReplicateur(jobRep);
                            jobRep = new RepJob();
                        }
                    }

                    if (jobRep.Instructions.Count > 0)
                    {
                        ctx.SendToReplicateur(jobRep);
                    }


                }
            }
        }

        /// <summary>
        /// Writes the URL list of one site's published, non-quarantined products and of their
        /// marque, categorie1 to 4, sous_famille, famille and rayon pages into a temporary
        /// check.list. It then zips that file alone into another temporary file and returns that
        /// path, which the caller must delete.
        /// </summary>
        public static string ConvertURL2PrestaShop(ContexteMetier ctx, long garvarenId, long prestaShopId)
        {
            string garvarenURL = null;
            ctx.SQLReader(string.Format("SELECT main_domain_name FROM si_site WHERE no_si_site = {0}", garvarenId),
                delegate (SQLReaderResult result)
                {
                    garvarenURL = result.DataReader.GetString(0);
                }
            );
            // Without a matching si_site row the method stops before creating any file.
            if (garvarenURL == null)
                throw new Exception("site GARVAREN non trouvé ou invalide");
            var prestaShop = new PrestaShop.PrestaShopWebSiteConfiguration(ctx, prestaShopId);

            string tmpFile  = Path.GetTempFileName();
            string tmpZip   = null;

            try
            {
                // -- génére CHECK.LIST --
                using (var fichierListeURL = new StreamWriter(tmpFile))
                {
                    // The first line is the configured URL with a trailing "/api/" removed.
                    var site = prestaShop.Config.URL;
                    if (site.EndsWith("/api/"))
                    {
                        site = site.Substring(0, site.Length - "/api/".Length);
                    }
                    fichierListeURL.WriteLine(site);

                    ctx.SQLReader(string.Format(@"SELECT critmod.no_critmod, critmod.no_modele, 
                                                            (SELECT ARRAY_ACCUM(no_article) FROM article LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille) WHERE no_critmod = critmod.no_critmod AND article.quarantaine = 0 AND libtaille.libelle <> '' AND libtaille.libelle <> '.'),
                                                            modele.code_modele
                                                            FROM si_critmod 
                                                            LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod) 
                                                            LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) 
                                                        WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0 AND modele.quarantaine = 0", garvarenId),
                        delegate (SQLReaderResult result)
                        {
                            var no_critmod = result.DataReader.GetInt64(0);
                            var no_modele = result.DataReader.GetInt64(1);
                            // Product lines are "/produit/" plus the sanitized code_modele (at
                            // most 100 characters), ",id-" and no_critmod; code "AB 12" with
                            // critmod 7 gives "/produit/AB12,id-7".
                            fichierListeURL.WriteLine("/produit/" + Sanitize(result.DataReader.GetString(3),100) + ",id-" + no_critmod);
                        }
                    );

                    ctx.SQLReader(string.Format(@"SELECT DISTINCT modele.no_marque, si_marque.smart_url FROM si_critmod LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod)
                                                            LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) LEFT JOIN si_marque ON (si_marque.no_marque = modele.no_marque AND si_marque.no_si_site = {0})
                                                            WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0", garvarenId),
                        delegate (SQLReaderResult result)
                        {
                            var no_marque = result.DataReader.GetInt64(0);
                            var smart_url = result.DataReader.GetString(1);
                            // This and the later queries write only non-empty smart_url values,
                            // one per line. DISTINCT applies within each query, so the same path
                            // can appear more than once across them.
                            if (!string.IsNullOrEmpty(smart_url))
                            {
                                fichierListeURL.WriteLine("/" + smart_url);
                            }
                        }
                    );

                    // Runs the same query for categorie1 to categorie4 by substituting the level
                    // into the table and column names.
                    for (int niveauCategorie = 1; niveauCategorie <= 4; niveauCategorie++)
                    {
                        ctx.SQLReader(string.Format(@"SELECT DISTINCT si_categorie{1}.no_categorie{1}, si_categorie{1}.smart_url FROM si_critmod LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod)
                                                LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) LEFT JOIN si_categorie{1} ON (si_categorie{1}.no_categorie{1} = modele.no_categorie{1} AND si_categorie{1}.no_si_site = {0})
                                                WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0", garvarenId, niveauCategorie),
                            delegate (SQLReaderResult result)
                            {
                                var no_categorie = result.DataReader.GetInt64(0);
                                var smart_url = result.DataReader.GetString(1);
                                if (!string.IsNullOrEmpty(smart_url))
                                {
                                    fichierListeURL.WriteLine("/" + smart_url);
                                }
                            }
                        );
                    }

                    ctx.SQLReader(string.Format(@"SELECT DISTINCT si_sous_famille.no_sous_famille, si_sous_famille.smart_url FROM si_critmod LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod)
                                                        LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) 
                                                        LEFT JOIN si_sous_famille ON (si_sous_famille.no_sous_famille = modele.no_sous_famille AND si_sous_famille.no_si_site = {0})
                                                        WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0", garvarenId),
                        delegate (SQLReaderResult result)
                        {
                            var no_sous_famille = result.DataReader.GetInt64(0);
                            var smart_url = result.DataReader.GetString(1);
                            if (!string.IsNullOrEmpty(smart_url))
                            {
                                fichierListeURL.WriteLine("/" + smart_url);
                            }
                        }
                    );

                    ctx.SQLReader(string.Format(@"SELECT DISTINCT si_famille.no_famille, si_famille.smart_url FROM si_critmod LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod)
                                                        LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) 
                                                        LEFT JOIN sous_famille ON (sous_famille.no_sous_famille = modele.no_sous_famille)
                                                        LEFT JOIN si_famille ON (si_famille.no_famille = sous_famille.no_famille AND si_famille.no_si_site = {0})
                                                        WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0", garvarenId),
                        delegate (SQLReaderResult result)
                        {
                            var no_famille = result.DataReader.GetInt64(0);
                            var smart_url = result.DataReader.GetString(1);
                            if (!string.IsNullOrEmpty(smart_url))
                            {
                                fichierListeURL.WriteLine("/" + smart_url);
                            }
                        }
                    );

                    ctx.SQLReader(string.Format(@"SELECT DISTINCT si_rayon.no_rayon, si_rayon.smart_url FROM si_critmod LEFT JOIN critmod ON (critmod.no_critmod = si_critmod.no_critmod)
                                                        LEFT JOIN modele ON (modele.no_modele = critmod.no_modele) 
                                                        LEFT JOIN sous_famille ON (sous_famille.no_sous_famille = modele.no_sous_famille)
                                                        LEFT JOIN famille ON (famille.no_famille = sous_famille.no_famille)
                                                        LEFT JOIN si_rayon ON (si_rayon.no_rayon = famille.no_rayon AND si_rayon.no_si_site = {0})
                                                        WHERE si_critmod.no_si_site = {0} AND si_critmod.published > 0 AND critmod.quarantaine = 0", garvarenId),
                        delegate (SQLReaderResult result)
                        {
                            var no_rayon = result.DataReader.GetInt64(0);
                            var smart_url = result.DataReader.GetString(1);
                            if (!string.IsNullOrEmpty(smart_url))
                            {
                                fichierListeURL.WriteLine("/" + smart_url);
                            }
                        }
                    );
                }

                // -- génère l'archive --

                tmpZip = System.IO.Path.GetTempFileName();

                try
                {
                    // On failure the partial zip is deleted before rethrowing; the outer finally
                    // deletes the text list in every case.
                    using (ZipOutputStream outputStream = new ZipOutputStream(File.OpenWrite(tmpZip)))
                    {
                        outputStream.PutNextEntry(new ZipEntry("check.list"));
                        using (var file = File.OpenRead(tmpFile))
                            file.CopyTo(outputStream);
                    }
                }
                catch
                {
                    File.Delete(tmpZip);
                    throw;
                }

                return tmpZip;
            }
            finally
            {
                File.Delete(tmpFile);
            }
        }

		/// <summary>
		/// Encodes Source with the StreamWriter's default UTF-8 and returns its first Len bytes.
		/// The encoded text must be at least Len bytes long or Array.Copy throws. Disposing the
		/// writer flushes it into Dest, and ToArray still reads a closed MemoryStream.
		/// </summary>
		internal byte[] ExtractBytes(string Source, int Len)
		{
			using (MemoryStream Dest = new MemoryStream())
			{
				using (StreamWriter SW = new StreamWriter(Dest))
				{
					SW.Write(Source);
				}
				byte[] Res = new byte[Len];
				Array.Copy(Dest.ToArray(), Res, Len);
				return Res;
			}
		}

		internal void ChangeExportKey(string NewKey)
		{
			// The IV takes the first 16 bytes of the new key, the AES block size.
			if (AESProvider != null) AESProvider.IV = ExtractBytes(NewKey, 16);
			SignExportKey = NewKey;
		}

		internal void ChangeImportKey(string NewKey)
		{
			SignImportKey = NewKey;
		}

        /// <summary>
        /// On the first call for a pusher ID, computes queries for every IPSIOQueryType at once and
        /// caches them. The enum's integer values serve as array indexes, so they must run from 0
        /// without gaps.
        /// </summary>
        internal string GetPusherQuery(sydaZo.IPSIO.garvarenPushers.garvarenPusher Pusher, IPSIOQueryType Query)
        {
            if (!QueriesCacheByPusherId.ContainsKey(Pusher.ID))
            {
                IPSIOQueryType[] vppQueriesTypes = (IPSIOQueryType[])Enum.GetValues(typeof(IPSIOQueryType));
                string[] queries = new string[vppQueriesTypes.Length];
                foreach (IPSIOQueryType vpQuery in vppQueriesTypes)
                {
                    queries[(int)vpQuery] = Pusher.ComputeGetDataQuery(this, vpQuery);
                }

                QueriesCacheByPusherId[Pusher.ID] = queries;
            }

            return QueriesCacheByPusherId[Pusher.ID][(int)Query];
        }

		/// <summary>
		/// Builds a fresh client with a 600000 ms (10 minute) timeout, cache bypass and UTF-8,
		/// makes it current and restarts the two-hour age clock. A rejected cache policy is
		/// ignored.
		/// </summary>
		public WebClient Cleanup()
		{
			CookieAwareWebClient WC = new CookieAwareWebClient();
			WC.TimeOut = 600000;

			try
			{
				WC.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
			}
			catch
			{
			// Mauvais paramètrage posible... Dommage mais tant pis !
			}
			WC.Encoding = System.Text.Encoding.UTF8;

			WebClientLastReset = DateTime.Now;
			WebClient = WC;

			return WC;
		}

		/// <summary>
		/// Returns the current client. A new one is built when none exists, for example after a
		/// failed send cleared it, or when the current one is older than two hours.
		/// </summary>
		internal WebClient GetWebClient(ProgressTraitment PushTraitment)
		{
			WebClient WC = WebClient;
			TimeSpan ResetSpan = DateTime.Now - WebClientLastReset;
			if (WC == null ||
				ResetSpan.TotalSeconds > 7200) //2h -> nouvelle instance
			{
				Cleanup();
				WC = WebClient;
			}

			return WC;
		}
		
		/// <summary>
		/// MD5 over Key, DataToSign, Action, the daemon's licence ID and AuthID, written in that
		/// order as UTF-8 text, so the site must hash the same sequence. The hash is read only
		/// after the writer, and with it the CryptoStream, is disposed, which finalises the digest.
		/// </summary>
		internal string ComputeSignature(string Key, string Action, string DataToSign)
		{
			using (MD5 VCalc = MD5.Create())
			{
				using (CryptoStream Crypt = new CryptoStream(new DummyStream(), VCalc, CryptoStreamMode.Write))
				{
					using (StreamWriter Writer = new StreamWriter(Crypt))
					{
						Writer.Write(Key);
						Writer.Write(DataToSign);
						Writer.Write(Action);
                        Writer.Write(Daemon.Environment.LicenceID);
						Writer.Write(AuthID);
					}
				}

				return IOLicence.Md5Hash.FormatHash(VCalc.Hash, false);
			}
		}

		/// <summary>
		/// Push commands sign their data field; every other action signs an empty string.
		/// </summary>
		private void AddExportSignature(NameValueCollection Args)
		{
			string V;
			if (Args["action"] == "push")
				V = ComputeSignature(SignExportKey, Args["action"], Args["data"]);
			else
				V = ComputeSignature(SignExportKey, Args["action"], "");

			Args.Add("token", V);
		}

		internal void InformTA(ProgressTraitment InformTraitment, sydaZo.IPSIO.garvarenPushers.garvarenPusher Pusher, int SizeInBytes)
		{
			// le PUSH vient de démarrer, on envoii un INFORM TA afin
			// d'évitr de spammer le TA en cas d'envoie simultanés, d'autres 
			// messages IPSIO peuvent alors être ignorés par le TA pendant l'envoie.
			TimeSpan TSSinceLastInformTA = DateTime.Now - _LastInformTADate;

            // Seconds is the seconds component of the elapsed time, which is not negative while
            // the last notice lies in the past, so each call normally sends a notice.
            if (TSSinceLastInformTA.Seconds >= 0) // Permet à tous les sous-systèmes du TA en écoute de récupérer d'une XX erreur locale sur GARVAREN
			{
				Daemon.Notify(
					InformTraitment,
					"IPSNOTICE",
					string.Format("({0}) START_PUSH {1} ({2})", SiteName, Pusher.HumanName, SizeInBytes)
				);
				_LastInformTADate = DateTime.Now;
			}
		}

		/// <summary>
		/// Posts a signed command and returns the first reply line as the result code, with the
		/// rest in ErrStr; a reply "OK\nstored" returns "OK" with ErrStr "stored". A reply without
		/// a newline returns "" with an empty ErrStr. RELOAD and NEW CHALLENGE replies throw
		/// RetryException instead of returning.
		/// </summary>
		internal string SendToSite(ProgressTraitment SendTraitment, string Cmd, NameValueCollection Args, out string ErrStr)
		{
			SendTraitment.CancelCheck(); //Au cas où !
			WebClient WC = GetWebClient(SendTraitment);


			if (Args == null)
				Args = new NameValueCollection();
			// Args is changed in place, so a collection reused across calls would carry repeated
			// action, version and token values.
			Args.Add("action", Cmd);
            Args.Add("v", "2");
            Args.Add("sdv", LoadPack.ProductVersion.ToString());

			// Signing must follow the action field, since AddExportSignature reads action and data
			// from Args.
			AddExportSignature(Args);
            string S;

            try
            {
                // Args goes out as a form-encoded POST to URL, and the reply bytes are decoded as
                // UTF-8.
                S = Encoding.UTF8.GetString(WC.UploadValues(URL, "POST", Args));
            }
            catch
            {
                // Dropping the client makes the next GetWebClient build a new one.
                WebClient = null;
                throw;
            }


            string Res = "";
			string StatusLine = "";
			int P = S.IndexOf('\n', 0);
			if (P >= 0)
			{
				Res = S.Substring(0, P);
				if (S.Length > P + 1)
					StatusLine = S.Substring(P + 1);
				else
					StatusLine = "";
			}

			switch (Res)
			{
				case "RELOAD":
					ReloadRevisions = true;
					throw new sydaZo.IPSIO.garvarenPushToServer.RetryException(LoadPack.Translate("Le site a demandé une mise au point des révisions !"));

				case "NEW CHALLENGE":
					// The rest of the reply becomes the new export key and AES IV before the retry
					// is requested.
					ChangeExportKey(StatusLine);
					throw new sydaZo.IPSIO.garvarenPushToServer.RetryException(LoadPack.Translate("Le site a publié un nouveau challenge !"));
			}

			ErrStr = StatusLine;
			return Res;
		}
	}

	/// <summary>
	/// Polls the site on a background thread. Each pop reply is imported and, when it carries data,
	/// acknowledged with a confirm request that uses its tag.
	/// </summary>
	[Obsolete]
	public class garvarenPopFromServer
	{
		/// <summary>
		/// Set by Stop to end the loop; the thread resets it to false on exit so Start can run
		/// again.
		/// </summary>
		private bool _Ended;
		/// <summary>
		/// Shared between the polling thread and Stop. Either side may clear it, and _Listen
		/// rebuilds it when null.
		/// </summary>
		private CookieAwareWebClient _WebClient;
		private TemplateObjet.ProgressTraitment _Traitment;
		private ReplicationDaemon _ParentDaemon;
		private garvarenSite _Site;
		private int _RequestId;
		private Thread _Thread;

		private readonly ULog _Logs;

		public garvarenPopFromServer(ReplicationDaemon ParentDaemon, garvarenSite Site)
		{
			_ParentDaemon = ParentDaemon;
			_Logs = _ParentDaemon.Logs.CreateLogOperation(string.Format("garvaren s>p ({0})",Site.InternalName));
			_Site = Site;
		}

		/// <summary>
		/// Stops a running listener first, then starts a thread that calls _Listen until Stop or a
		/// CancelException from the general traitment ends it. A reply naming a closed site waits
		/// 60 seconds, any other failure is logged and waits 30 seconds, and errors raised after
		/// Stop are not logged.
		/// </summary>
		public void Start()
		{
			if (_Thread != null)
				Stop();

			_Traitment = _ParentDaemon.GetGeneralTraitment();
			_Ended = false;


			Thread newThread = new Thread((ThreadStart)delegate
			{
				using (_Logs.DoAndLog("Gestion du site «{0}»", this._Site.SiteName))
				{
					try
					{
						while (!_Ended)
						{
							_Traitment.CancelCheck();

							try
							{
								_Listen(null);
							}
							catch (garvarenPushToServer.PushException Exc)
							{
								if (!this._Ended)
								{
									if (Exc.ErrStr.Contains(" IS CLOSED ")) // Site GARVAREN fermée
									{
										_Logs.Warning("La réplication de {0} vers Polaris est provisoirement fermée ! ({1})", this._Site.SiteName, Exc.ErrStr);
										// Le site GARVAREN est fermé ... prudence !
										using (_Logs.Do("Attente 60secs"))
										{
											_Traitment.CancelableSleep(60000);
										}
									}
									else
									{
										_Logs.Error(Exc); // Erreur interne du site GARVAREN à l'écoute
										// Si la commande ne passe pas après cet attente de 30 secondes... ce sera à refaire un jour de toute façon.
										using (_Logs.Do("Attente 30secs"))
										{
											_Traitment.CancelableSleep(30000);
										}
									}
								}
							}
							catch (Exception Exc)
							{
								if (!this._Ended)
								{
									_Logs.Error(Exc);
									// Si la commande ne passe pas après cet attente de 30 secondes... ce sera à refaire un jour de toute façon.
									using (_Logs.Do("Attente 30secs"))
									{
										_Traitment.CancelableSleep(30000);
									}
								}
							}
						}
					}
					catch (TemplateObjet.CancelException)
					{
						_Logs.Info("Demande de fin de l'écoute GARVAREN par un sous-système");
					}
				}

				// Clearing these on exit lets a later Start begin without calling Stop.
				_Ended = false;
				_Thread = null;
			});
			newThread.Name = "GARVAREN S->P";
			_Thread = newThread;
			newThread.Start();
		}

		/// <summary>
		/// Signals the loop, cancels the current client and blocks until the thread exits; Join
		/// waits out any sleep or request in progress.
		/// </summary>
		public void Stop()
		{
			_Ended = true;
			Thread thread = _Thread;
			if (thread == null)
				return;

			WebClient WC = this._WebClient;
			this._WebClient = null;

			if (WC != null)
				WC.CancelAsync();

			thread.Join();
		}

		/// <summary>
		/// A null or empty tag sends a signed pop and hands the reply to Traitment. A returned tag
		/// triggers one nested call that sends the signed confirm for it. Any failure clears the
		/// shared client and rethrows to the loop in Start.
		/// </summary>
		private void _Listen(string ConfirmTag)
		{
			if (_Ended)
				return;

			CookieAwareWebClient WC = this._WebClient;
			if (WC == null)
			{
				WC = new CookieAwareWebClient();
				WC.Encoding = Encoding.UTF8;
				this._WebClient = WC;
			}

			try
			{
				if (ConfirmTag == null || ConfirmTag == "")
				{
					using (_Logs.Do("Ecoute"))
					{
						string Sign = _Site.ComputeSignature(_Site.SignImportKey, "pop", "");

						// rand to avoid any cache between request
						_RequestId++;

						WC.TimeOut = 30000; // on est sur du réseau local, 30 seconde max, pour pop le data, le serveur peut mettre 10 minute à répondre.
						using (StringReader SR = new StringReader(WC.DownloadString(string.Format("{0}?action=pop&protocol=2&pushMode=0&sdv={1}&token={2}&rid={3}", _Site.URL, LoadPack.ProductVersion.ToString(), Sign, _RequestId))))
						{
							_Logs.DoChange("Traitement des données importées");
							string ConfirmNeed = Traitment(SR);
							// si Traitment retourne null, c'est qu'il n'y a rien à confirmer (pas de données).
							if (ConfirmNeed != "" && ConfirmNeed != null)
								_Listen(ConfirmNeed);
						}

					}//using livre
				}
				else
				{
					using (_Logs.Do("Validation"))
					{
						string Sign = _Site.ComputeSignature(_Site.SignImportKey, "confirm", "");
                        // The confirm reply body is not inspected; only a thrown error signals
                        // failure.
                        WC.DownloadData(new Uri(string.Format("{0}?action=confirm&sdv={1}&tag={2}&token={3}", _Site.URL, LoadPack.ProductVersion.ToString(), ConfirmTag, Sign)));
					}//using livre
				}
			}
			catch
			{
				_WebClient = null; // ici, on à accès au WebClient directement et sans protection.
				throw;
			}
		}

		/// <summary>
		/// Reads a pop reply whose first line, stripped of leading dots, is the status. OK is
		/// followed by a data flag line, the confirm tag and a SOAP message; KO and unknown
		/// statuses throw PushException with the rest as text. Returns the tag to confirm, or null
		/// when nothing must be confirmed.
		/// </summary>
		private string Traitment(StringReader dataStream)
		{
			if (_Ended)
				return null;

			_Logs.DoChange("Importation données");

			string s = dataStream.ReadLine().TrimStart(new char[]{'.'});
			string ConfirmTag;
			SOAPMsg XMLMessage;

			switch (s)
			{
				case "OK":
					// A second line of "0" means no data, and the switch exits to a 30-second
					// pause.
					if (dataStream.ReadLine() == "0")
						break;

					ConfirmTag	= dataStream.ReadLine(); // on récupère le tag intégrer à la réponse d'écoute.

					// Everything after the tag line is parsed as XML; a null result aborts before
					// anything is imported.
					XMLMessage = SOAPMsg.LoadFromXML(dataStream);
					if (XMLMessage == null)
						throw new Exception(LoadPack.Translate("Le message PUSH du site n'a pas pu être décodé !"));


					// All requests run in one replicator context. The tag is returned only after
					// every request is processed, so an exception in any of them leaves the batch
					// unconfirmed.
					using (ContexteReplicateur Contexte = _ParentDaemon.CreateContext(_Traitment, "16384"))
					{
						try
						{
							StringBuilder SOAPResponse = new StringBuilder();
							foreach (SOAPRequest Req in XMLMessage.Requests)
							{
								using (_Logs.DoAndLog("Importation de {0}", Req.HumanName().ToLower()))
								{
									// Each request is marked as pushed and bound to this site's
									// NoSiSite before Process runs.
									Req.IsFromPush = true;
									Req.SetIdSite(_Site.NoSiSite);
									Req.Process(Contexte, SOAPResponse);
								}
							}
                            return ConfirmTag;
						}
						catch (TemplateObjet.CancelException)
						{
							// L'utilisateur à demander l'arrêt sur une itération de replication
							// la confirmation ne doit pas être émise !
							return null;
						}
					}

				case "KO":
					// Le serveur à rencontrer une erreur...
					throw new garvarenPushToServer.PushException(s, dataStream.ReadToEnd());

				case "NEW CHALLENGE":
					// The rest of the reply becomes the import key that signs the next pop and
					// confirm.
					this._Site.ChangeImportKey(dataStream.ReadToEnd());
					return null;

				case "CONFIRMED":
					return null;

				default:
					throw new garvarenPushToServer.PushException(s, dataStream.ReadToEnd());
			}

			_Logs.DoChange("attente données à importer");
			// Thread.Sleep is not cancellable, so a Stop during this pause waits up to 30 seconds
			// in Join.
			Thread.Sleep(30000);

			// Pas de données à importer !
			return null;
		}
	}
}
