/*
 * Keeps a retail back office and a remote shop module in step over HTTP, in both directions.
 * Construction probes the module's version endpoint, following redirects by hand, then settles the
 * base URL and reads the module's settings. After that, every call goes through SendToAPI using
 * one cached, authenticated HttpClient. ImportChanges pulls customers and orders as XML and writes
 * them as back-office clients and sales. Sync runs Execute, which builds one XML document
 * (gzip-compressed when the module allows) from the Prepare* methods, uploads the photos it
 * references, then queues the document on the server. Per-element checkpoints stored as JSON in
 * the site's si_site row decide which rows each Prepare* method resends; they are persisted only
 * after a successful upload or import.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepCommon;
using RepGestionBase;
using logger;
using RepGestionSQL;
using ralrifen_Clients;
using ralrifen_Ventes;
using ralrifen_GestionStock;
using norroZo.Utilitaire;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using System.Data;
using RepMetier;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections;
using System.IO;
using System.Xml;
using NetworkLayer.Utilitaires;
using System.Net;
using System.Xml.Serialization;
using HttpClient = System.Net.Http.HttpClient;

namespace sydaZo.PrestaShop.LinkApi
{
    public class LinkApi
    {
        /// <summary>
        /// Batch size shared by the catalog, stock, promotion and photo loops. IDs are dequeued at
        /// most 1000 at a time, so every SQL IN list and every photo-info request stays bounded
        /// however many items changed.
        /// </summary>
        const int QueueIterationCount = 1000;

		/// <summary>
		/// Filled once per instance by LoadTauxTVA and never refreshed afterwards. It maps a tax
		/// group number, as text, to the highest rate currently valid for the reference country.
		/// Callers use the rate as a fraction in 1 + rate.
		/// </summary>
		private Dictionary<string, Decimal> _TauxTaxes;

        /// <summary>
        /// Site settings read throughout: URL, API key, stores, till, card type and sync options.
        /// It is internal so the nested import classes can reach it through the LinkApi instance
        /// passed to them.
        /// </summary>
        internal readonly PrestaShopWebSiteConfiguration Configuration;

        #region Informations poster par le Link Api (Version du module)

        /// <summary>
        /// JSON answer of the api_version controller. Init keeps it only when api_enabled is true
        /// and a version string is present.
        /// </summary>
        public class LinkApiVersion
        {
            public bool api_enabled;

            public bool support_zip;

            public string version;

            public int max_upload;

            Version _api_version;

            /// <summary>
            /// Parsed on first read and cached. It stays null while version is null; a version
            /// string that System.Version cannot parse throws here.
            /// </summary>
            public Version api_version
            {
                get
                {
                    if (_api_version == null && version != null)
                    {
                        _api_version = new Version(version);
                    }

                    return _api_version;
                }
            }
        }
        /// <summary>
        /// Set by Init only for an enabled module of version 3.12 or later. Execute reads
        /// support_zip from it, so a LinkApi whose construction failed cannot upload.
        /// </summary>
        LinkApiVersion _PolarisLinkVersion;
        #endregion
        #region Informations sur le serveur PrestaShop (depuis lui-même)

        /// <summary>
        /// JSON answer of api_info, read once at the end of Init. A resync above zero makes Sync
        /// reset every checkpoint. An accept_photos of zero stops photo lists from being written
        /// and photos from being registered for upload.
        /// </summary>
        public class LinkApiInformation
        {
            public int resync;
            public int accept_photos = 1;

            public TaxesInformations[] Taxes;

            public class TaxesInformations
            {
                public string id_tax_rules_group;
                public string name;
            }
        }

        public LinkApiInformation Informations
        {
            get
            {
                return _Informations;
            }
        }
        LinkApiInformation _Informations;

        #endregion

        #region Réponses du Link Api

        /// <summary>
        /// Shape of an error body. SendToAPI parses any body starting with {"error": into it and
        /// throws an LException when error is not zero.
        /// </summary>
        public class LinkApiError
        {
            public int error;
            public string msg;
        }

        /// <summary>
        /// One entry of the api_photoInfo answer: the etag the server holds for a photo id. Execute
        /// compares it with the local md5-size etag to decide whether to upload.
        /// </summary>
        public class LinkApiPhotosResponse
        {
            public ulong id_polaris;
            public string etag;
        }

        /// <summary>
        /// Answer to api_enqueueJob. On a chunked upload, the id returned by the first part links
        /// the later parts and the closing call to the same job.
        /// </summary>
        public class LinkAPIEnqueueResult
        {
            public string id;
            public int len;
        }

        #endregion

        /// <summary>
        /// Counts characters of the decoded response text, not bytes.
        /// </summary>
        long _StatsReceive;
        /// <summary>
        /// Adds the body length on every attempt, so a retried upload is counted each time it is
        /// sent.
        /// </summary>
        long _StatsSent;
        /// <summary>
        /// Raised by any failed customer or order import. ImportChanges then keeps the previous
        /// checkpoint so the same range is pulled again.
        /// </summary>
        bool _ErreurImport;

        public long StatsReceive 
		{
            get
            {
                return _StatsReceive;
            }
        }

        public long StatsSent
        {
            get
            {
                return _StatsSent;
            }
        }

        /// <summary>
        /// Last Date header seen by SendToAPI. ImportChanges uses it as the next checkpoint when
        /// the answer carries no date attribute.
        /// </summary>
        DateTime? _ServerTime = null;
        /// <summary>
        /// Base of every call. After Init it ends with the module query prefix, so a service name
        /// and its parameters are appended directly (for example api_info&amp;resync_ok=1).
        /// </summary>
        string _ModuleURL = "";
        /// <summary>
        /// Upper bound of one request body, in bytes. Init lowers it to the module's max_upload
        /// when that is smaller. SendPartsToApi cuts larger job uploads into parts of this size,
        /// and Execute passes it to TmpStream.CreateWith.
        /// </summary>
        int _LinkApiMaxUploadSize = 4000000;

        /// <summary>
        /// Created on first use by GetWebClient, then shared by every call of this instance.
        /// </summary>
        HttpClient _WebClient;

        /// <summary>
        /// Checkpoints by element name. The field is null until LoadSyncInfos runs, so GetSyncInfo
        /// needs that call first; Execute, Sync and ResyncAll make it before use.
        /// </summary>
        Dictionary<string, SyncInfo> _SyncInfos;
        /// <summary>
        /// The JSON as last read or written, so SaveSyncInfos skips the database update when
        /// nothing changed.
        /// </summary>
        string _SyncInfosStr;

        /// <summary>
        /// Construction does all the network probing. It throws when the module is missing, older
        /// than 3.12, redirects too often, or answers with an unexpected status.
        /// </summary>
        public LinkApi(RepGestionBase.ContexteMetier ctx, PrestaShopWebSiteConfiguration configuration)
        {
            Configuration = configuration;

            Init(ctx);
        }

        private void Init(RepGestionBase.ContexteMetier ctx)
        {
            try
            {
                using (ctx.Logs.Do("Interrogation version PrestaShop LinkAPI"))
                {
                    var cancelToken = ctx.ProgressTraitment.CreateCancelToken();
                    // The version probe and all later calls share this front-controller prefix;
                    // only the controller name after it changes.
                    string PathVersion = "index.php?fc=module&module=polarislink&controller=";
                    string uri = PathVersion + "api_version";

                    string urlBase = Configuration._SpecificConfig.URL;
                    
                    // The configured URL is reduced to the shop root with exactly one trailing
                    // slash. A trailing slash is dropped, a final api segment is cut off while the
                    // slash before it is kept, and a slash is added back when missing. A base
                    // ending in /api/ and the plain root therefore give the same result.
                    if (urlBase.EndsWith("/")) urlBase = urlBase.Substring(0, urlBase.Length - 1);

                    if (urlBase.EndsWith("/api"))
                    {
                        urlBase = urlBase.Substring(0, urlBase.Length - 3);
                    }

                    if (!urlBase.EndsWith("/"))
                    {
                        urlBase += "/";
                    }

                    _ModuleURL = urlBase + uri;
                    // Allows ten requests in total. The eleventh pass through the loop throws
                    // before sending anything.
                    int maxAllow = 10;

                    bool finished = false;
                    while (!finished)
                    {
                        if (maxAllow-- <= 0)
                        {
                            throw new Exception("Trop de redirections dans l'appel PrestaShop par le serveur");
                        }

                        // Each probe uses a fresh client with no credentials and automatic
                        // redirects turned off. Every redirect is therefore seen here, and the
                        // final address is kept in _ModuleURL for all later calls.
                        var responseTask = CreateWebClient(false, false).GetAsync(_ModuleURL, HttpCompletionOption.ResponseHeadersRead, cancelToken);
                        responseTask.Wait();

                        using (HttpResponseMessage response = responseTask.Result)
                        {
                            if (response != null)
                            {
                                // For 301, 302, 303, 307 and 308, each Location value is resolved
                                // against the current address, so relative targets also work. The
                                // loop then requests the new address.
                                if (response.StatusCode == HttpStatusCode.MovedPermanently || response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.TemporaryRedirect || response.StatusCode == HttpStatusCode.SeeOther || response.StatusCode == (HttpStatusCode)308)
                                {
                                    foreach (var newLocation in response.Headers.GetValues("Location"))
                                    {
                                        _ModuleURL = new Uri(new Uri(_ModuleURL), newLocation).ToString();
                                    }
                                }
                                else
                                {
                                    // Any other status ends the loop. A 200 is parsed, a 404
                                    // leaves the version unset (reported below as a missing
                                    // module), and any other code throws.
                                    finished = true;

                                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        var task = response.Content.ReadAsStringAsync();
                                        task.Wait(cancelToken);

                                        LinkApiVersion linkVersion = null;
                                        // A body that is not the expected JSON is only logged. The
                                        // version then stays null and the missing-module error
                                        // below is raised.
                                        try
                                        {
                                            linkVersion = SerializableJSON<LinkApiVersion>.LoadFromJSON(task.Result);
                                        }
                                        catch (Exception e)
                                        {
                                            ctx.Logs.Warning(e, "impossible d'obtenir des informations cohérentes de la passerelle, passage en mode legacy...");
                                            linkVersion = null;
                                        }

                                        if (linkVersion != null && linkVersion.api_enabled && linkVersion.api_version != null)
                                        {
                                            _PolarisLinkVersion = linkVersion;
                                            // The upload limit can only shrink: a module that
                                            // reports more than the default keeps the default.
                                            if (_LinkApiMaxUploadSize > _PolarisLinkVersion.max_upload)
                                            {
                                                _LinkApiMaxUploadSize = _PolarisLinkVersion.max_upload;
                                            }
                                        }
                                    }
                                    else if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                                    {
                                        throw new LException("le serveur a renvoyé un code d'erreur {0} inattendu", response.StatusCode);
                                    }
                                }
                            }
                        }
                    }

                    // Turns the final version URL back into the bare prefix by removing the
                    // controller name. This relies on the final address still containing the
                    // original prefix text.
                    _ModuleURL = _ModuleURL.Replace(uri, PathVersion);

                    if (_PolarisLinkVersion != null)
                    {
                        ctx.Logs.Info("PolarisLinkAPI version {0}{1}", _PolarisLinkVersion.version, new Uri(_ModuleURL).Scheme.ToLower() == "https" ? " (SSL)" : "");
                        // Modules older than 3.12 are refused even though they answered correctly.
                        if (new Version(_PolarisLinkVersion.version) < new Version("3.12"))
                        {
                            throw new Exception("Cette version de Polaris ne communique qu'avec les passerelles de version 3.12 et supérieure : vous devez mettre à jour votre module PolarisLink pour continuer.");
                        }
                    }
                    else
                    {
                        throw new LException("Le module PolarisLink n'a pas été trouvé sur votre distribution de Prestashop");
                    }
                }

                // Read only once the URL is settled. This is the first call that reaches
                // GetWebClient, so the credentials that client caches are bound to the final
                // address.
                _Informations = SerializableJSON<LinkApiInformation>.LoadFromJSON(this.SendToAPI(ctx, "api_info"));
            }
            catch
            {
                // Checks for cancellation first, then rethrows the original exception unchanged.
                ctx.ProgressTraitment.CancelCheck();
                throw;
            }
        }

        /// <summary>
        /// Builds a new client on every call. With useCredential, Basic credentials for user
        /// linkapi and the site API key are registered for the current _ModuleURL and sent without
        /// waiting for a challenge. Every request carries a User-Agent with the product name and
        /// version.
        /// </summary>
        HttpClient CreateWebClient(bool useCredential = true, bool autoRedirect = true)
        {
            HttpClientHandler handler = new HttpClientHandler();

            if (useCredential)
            {
                CredentialCache cache = new CredentialCache();
                cache.Add(new Uri(_ModuleURL), "Basic", new NetworkCredential("linkapi", Configuration._SpecificConfig.APIKey));

                handler.Credentials = cache;
                handler.PreAuthenticate = true;
            }

            handler.AllowAutoRedirect = autoRedirect;

            return new HttpClient(handler) { DefaultRequestHeaders = { { "User-Agent", LoadPack.ProductName + " " + LoadPack.ProductVersionToString() } } };
        }

        /// <summary>
        /// Creates the authenticated client on first need and caches it. It is not rebuilt if
        /// _ModuleURL changes later.
        /// </summary>
        private HttpClient GetWebClient()
        {
            var r = _WebClient;

            if (r == null)
            {
                r = CreateWebClient();
                _WebClient = r;
            }

            return r;
        }

        /// <summary>
        /// In debug mode only, logs the status and the body of an HTTP answer. Text after the
        /// opening body tag is kept and reading stops at the closing tag or after about a million
        /// characters. Script runs are masked and the logged body is cut to 10000 characters.
        /// </summary>
        void DebugResponse(ULog log, WebResponse response)
        {
            if (log.DebugMode)
            {
				var httpWebResponse = response as HttpWebResponse;

				if (httpWebResponse != null)
                {
                    var sb = new StringBuilder();

                    using (var sr = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        while (!sr.EndOfStream && sb.Length < 1000000)
                        {
                            string line = sr.ReadLine();
                            if (line.Contains("<body"))
                            {
                                // A new opening body tag restarts the capture, so everything read
                                // before it is discarded.
                                sb.Clear();
                                var i = line.IndexOf("<body");
                                i = line.IndexOf(">", i);
                                if (i > 0)
                                {
                                    sb.Append(line.Substring(i + 1));
                                }
                            }
                            else if (line.Contains("</body>"))
                            {
                                sb.Append(line.Substring(0, line.IndexOf("</body>")));
                                break;
                            }
                            else
                            {
                                sb.AppendLine(line);
                            }
                        }
                    }

                    // The pattern is greedy and does not span lines. On a single line, everything
                    // from the first opening script tag to the last closing one becomes one mask.
                    string remScript = new System.Text.RegularExpressions.Regex("<script(.*)</script>").Replace(sb.ToString(), "**beeep**");

                    log.Debug("Code réponse HTTP : {0}", (int)httpWebResponse.StatusCode);
                    log.Debug("Corps réponse HTTP : {0}", FormatString.Trunc(remScript, 10000, '…'));
                }
            }
        }

        /// <summary>
        /// Splits only an api_enqueueJob body that is at least _LinkApiMaxUploadSize long; every
        /// other call goes straight to SendToAPI unchanged.
        /// </summary>
        string SendPartsToApi(ContexteMetier ctx, string webServiceName, Stream processStream = null, string contentType = null, int nbTries = 5)
        {
            if (webServiceName != "api_enqueueJob" || processStream.Length < _LinkApiMaxUploadSize)
            {
                return SendToAPI(ctx, webServiceName, processStream, contentType, nbTries);
            }
            else
            {
                using (ctx.Logs.Do("Envoi vers le serveur ({0:F0}ko)", processStream != null ? processStream.Length / 1024 : 0))
                {
                    // Example: 9,000,000 bytes with a 4,000,000 limit give 3 parts, of 4,000,000,
                    // 4,000,000 and 1,000,000 bytes.
                    var nbPart = Convert.ToInt32(Math.Ceiling(((decimal)processStream.Length) / ((decimal)_LinkApiMaxUploadSize)));
                    var buffer = new byte[_LinkApiMaxUploadSize];
                    long startAt = 0;
                    string id = "";
                    int currPart = 0;
                    // Reading starts from the beginning whatever position the caller left the
                    // stream at.
                    processStream.Seek(0, SeekOrigin.Begin);
                    while (processStream.Position < processStream.Length)
                    {
                        ctx.Logs.DoStep("Partie {0}/{1}", ++currPart, nbPart);
                        int nbL = processStream.Read(buffer, 0, buffer.Length);

                        if (nbL == 0)
                        {
                            break;
                        }

                        using (MemoryStream str = new MemoryStream())
						{
							str.Write(buffer, 0, nbL);

							// Every part is sent with partial=1. The first goes with an empty id
							// and startAt 0; in the example the next ones go with startAt 4000000
							// and 8000000.
							var r = SendToAPI(ctx, webServiceName + string.Format("&partial=1&id={0}&startAt={1}", id, startAt), str, contentType, nbTries);

							// Only the answer to the first part is parsed; its id is reused by
							// every later part and by the closing call.
							if (startAt == 0)
							{
								id = SerializableJSON<LinkAPIEnqueueResult>.LoadFromJSON(r).id;
							}

							startAt += nbL;
						}
                    }

                    // The closing call has no body and no partial flag. It passes the job id and
                    // the total length (9000000 in the example).
                    return SendToAPI(ctx, webServiceName + string.Format("&id={0}&startAt={1}", id, startAt), null, contentType, nbTries);
                }
            }
        }

        /// <summary>
        /// Sends one request, PUT when a body stream is given and GET otherwise, and returns the
        /// body text. The loop allows nbTries + 1 attempts (six by default), but only an
        /// IOException is retried, after a one-second cancelable pause. Every other exception,
        /// including the server errors raised below, is rethrown at once after a cancellation
        /// check.
        /// </summary>
        string SendToAPI(ContexteMetier ctx, string webServiceName, Stream processStream = null, string contentType = null, int nbTries = 5)
        {
            var webClient = GetWebClient();

            for (int _try = 0; _try <= nbTries; _try++)
            {
                int currentTry = _try + 1;
                using (ctx.Logs.Do("Envoi vers le serveur ({0:F0}ko - essai n°{1}/{2})", processStream != null ? processStream.Length / 1024 : 0, currentTry, nbTries))
                {
                    ctx.ProgressTraitment.CancelCheck();

                    try
                    {
						currentTry--;
                        var cancelToken = ctx.ProgressTraitment.CreateCancelToken();
						Task<HttpResponseMessage> responseTask;

                        if (processStream != null)
                        {
                            _StatsSent += processStream.Length;
                            // Rewinding makes each retry resend the whole body from the start.
                            processStream.Seek(0, SeekOrigin.Begin);
                            var content = new StreamContent(new NonClosingStream(processStream));
                            if (contentType != null)
                                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                            responseTask = webClient.PutAsync(_ModuleURL + webServiceName, content, ctx.ProgressTraitment.CreateCancelToken());
                        }
                        else
                        {
                            responseTask = webClient.GetAsync(_ModuleURL + webServiceName, HttpCompletionOption.ResponseContentRead, ctx.ProgressTraitment.CreateCancelToken());                            
                        }

						responseTask.Wait();

                        // The server clock from the Date header is kept for ImportChanges.
                        if (responseTask.Result.Headers.Date != null)
                        {
                            _ServerTime = responseTask.Result.Headers.Date.Value.DateTime;
                        }

                        var readStrTask = responseTask.Result.Content.ReadAsStringAsync();
                        readStrTask.Wait();

                        _StatsReceive += readStrTask.Result.Length;

                        // An error object with a non-zero code becomes an LException carrying the
                        // server's code and message. An error code of zero falls through to the
                        // normal checks.
                        if (readStrTask.Result.StartsWith("{\"error\":"))
                        {
                            LinkApiError err = SerializableJSON<LinkApiError>.LoadFromJSON(readStrTask.Result);
                            if (err.error != 0)
                            {
                                currentTry = nbTries + 1;
                                throw new LException("Le serveur a renvoyé une erreur : {0} - {1}", err.error, err.msg);
                            }
						}

                        // A body that is not JSON or an XML document is treated as a server
                        // failure, and its text goes into the exception. This includes an empty
                        // body.
                        if (!readStrTask.Result.StartsWith("[") && !readStrTask.Result.StartsWith("{") && !readStrTask.Result.StartsWith("<?xml "))
                        {
                            currentTry = nbTries + 1;
                            throw new LException("Le serveur a renvoyé une erreur inconnue : {0}", readStrTask.Result);
                        }

                        // The HTTP status is checked only after the body checks. A JSON error body
                        // is therefore reported with its own message before a failing status would
                        // be.
                        responseTask.Result.EnsureSuccessStatusCode();

                        return readStrTask.Result;
                    }
                    catch (IOException e)
                    {
                        ctx.ProgressTraitment.CancelCheck();

                        if (_try < nbTries)
                        {
                            ctx.Logs.Warning(e, "erreur lors de l'envoi des informations au serveur, réessai");
                            ctx.ProgressTraitment.CancelableSleep(1000);
                        }
                        else
                        {
                            // After the last allowed attempt, the IOException is wrapped instead
                            // of retried.
                            throw new LException("trop d'erreur lors de l'envoi des informations au serveur", e);
                        }
                    }
                    catch
                    {
                        ctx.ProgressTraitment.CancelCheck();
                        throw;
                    }
                }
            }

            return null;
        }

        #region Points de synchronisation

        /// <summary>
        /// Replaces the in-memory checkpoints with those stored in the checkpoint column of this
        /// site's si_site row, so any unsaved in-memory change is lost. When the JSON lists an
        /// element twice, the later entry wins.
        /// </summary>
        private void LoadSyncInfos(ContexteMetier ctx)
        {
            _SyncInfos = new Dictionary<string, SyncInfo>();

            string json = "";

            ctx.SQLReader(string.Format("SELECT checkpoint FROM si_site WHERE no_si_site = {0}", Configuration.NoSite), r =>
            {
                json = r.DataReader.GetString(0);
            });

            var infos = SerializableJSON<SyncInfo[]>.LoadFromJSON(json);

            if (infos != null)
            {
                foreach (var info in infos)
                {
                    if (!_SyncInfos.ContainsKey(info.Elt))
                    {
                        _SyncInfos.Add(info.Elt, info);
                    }
                    else
                    {
                        _SyncInfos[info.Elt] = info;
                    }
                }
            }

            // Kept so SaveSyncInfos can tell whether anything changed since loading.
            _SyncInfosStr = json;
        }

        /// <summary>
        /// Returns the live object, so callers change the checkpoint in place. An unknown element
        /// gets the same default start as SyncInfo.Reset, so every row modified since then is
        /// resent. It is also registered, so SaveSyncInfos stores it.
        /// </summary>
        public SyncInfo GetSyncInfo(string element)
        {
            if (_SyncInfos.ContainsKey(element))
            {
                return _SyncInfos[element];
            }

            var info = new SyncInfo();
            info.Elt = element;
            info.LM = "2000-01-01 00:00:00";

            _SyncInfos.Add(info.Elt, info);

            return info;
        }

        /// <summary>
        /// Serialises all checkpoints. Only when the JSON differs from the last loaded or saved
        /// text does it send an update of the site's checkpoint column through the replicator, at
        /// medium priority. It does nothing before LoadSyncInfos has run.
        /// </summary>
        internal void SaveSyncInfos(ContexteMetier ctx)
        {
            if (_SyncInfos == null)
            {
                return;
            }

            string json = SerializableJSON<IEnumerable<SyncInfo>>.ToJSON(_SyncInfos.Values);

            if (json != _SyncInfosStr)
            {
                var instruction = new RepGestionBase.Replication.InstructionUpdate("si_site", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("checkpoint", json) }, Configuration.NoSite.ToString());
                instruction.DNRAM = true;

                ctx.SendToReplicateur(instruction, RepCommon.Constantes.RepPriorities.Medium, RepCommon.Constantes.JobTypes.Standard, null, false);

                _SyncInfosStr = json;
            }
        }

        /// <summary>
        /// Dropping an element's checkpoint makes the next GetSyncInfo recreate it with the default
        /// start, so that element is resent in full. The change is saved immediately.
        /// </summary>
        private void SetResyncElements(ContexteMetier ctx, params string[] elements)
        {
            if (_SyncInfos == null)
            {
                LoadSyncInfos(ctx);
            }

            foreach (var element in elements)
            {
                if (_SyncInfos.ContainsKey(element))
                {
                    _SyncInfos.Remove(element);
                }
            }

            SaveSyncInfos(ctx);
        }

        /// <summary>
        /// One checkpoint. Elt names the element and LM holds a timestamp as text, which the SQL
        /// compares as a string against database timestamps cast to text.
        /// </summary>
        public class SyncInfo
        {
            public string Elt;
            public string LM;

            /// <summary>
            /// Moves the checkpoint back to the default start used by GetSyncInfo, which forces a
            /// full resend of the element.
            /// </summary>
            public void Reset()
            {
                LM = "2000-01-01 00:00:00";
            }

            public static SyncInfo Empty(string elt)
            {
                return new SyncInfo { Elt = elt, LM = "" };
            }
        }

        /// <summary>
        /// Builds the modified-since-checkpoint filter for one Prepare* query and, on Commit, moves
        /// the checkpoint to the database time read at construction. That time is taken before the
        /// query runs, so rows changed while the document is being built sort after the new
        /// checkpoint and go out next time.
        /// </summary>
        class Syncer
        {
            SyncInfo _SyncInfo;
            string[] _SQLLastModifFields;
            string _SQLLastModifBuiltField;
            string _CurrentTime;

            public SyncInfo SyncInfo
            {
                get
                {
                    return _SyncInfo;
                }
            }

            public Syncer(ContexteMetier ctx, SyncInfo syncInfo, params string[] SQLLastModifFields)
            {
                // The database's current UTC time as text; if several rows came back, the last one
                // would be kept.
                foreach (var time in ctx.SqlQueryListString("SELECT (current_timestamp at time zone 'utc')::TEXT"))
                {
                    _CurrentTime = time;
                }

                _SyncInfo = syncInfo;
                _SQLLastModifFields = SQLLastModifFields;

                // Example: fields m and fc give GREATEST(m.t_lastmodif, fc.t_lastmodif)::TEXT. A
                // field that already contains a dot, such as e.t_lastmaj, is used as written. At
                // least one field is needed for the expression to be complete.
                var sb = new StringBuilder();
                sb.Append("GREATEST(");

                foreach (var field in _SQLLastModifFields)
                {
                    if (!field.Contains("."))
                    {
                        sb.Append(field);
                        sb.Append(".t_lastmodif");
                    }
                    else
                    {
                        sb.Append(field);
                    }

                    sb.Append(", ");
                }

                // Strips the last comma and space before closing the call.
                sb.Remove(sb.Length - 2, 2);
                sb.Append(")::TEXT");

                _SQLLastModifBuiltField = sb.ToString();
            }

            public string GetSQLWhere()
            {
                // Text comparison: the newest of the listed timestamps must sort after LM.
                // GREATEST ignores NULLs, so a missing LEFT JOIN row does not hide a change in the
                // other table.
                return string.Format("({0} > '{1}')", _SQLLastModifBuiltField, _SyncInfo.LM);
            }

            public void Commit()
            {
                // Only changes the in-memory checkpoint. SaveSyncInfos makes it durable, and
                // Execute calls that only once the upload has succeeded.
                _SyncInfo.LM = _CurrentTime;
            }
        }

        #endregion

        #region Synchronisation depuis PrestaShop
        #region Sous-Objets envoyé par PrestaShop

        /// <summary>
        /// A customer element read from the api_pullchanges answer. Fields missing from the XML
        /// keep their initial values, so a customer without optin is handled as optin 0.
        /// </summary>
        [XmlRoot("customer")]
		public class CustomerImport
		{
			public string title = "";
			public string firstname;
			public string lastname;
			public int? optin = 0;
			public DateTime? birthday;
			public string notes;

			[XmlArrayItem("mail")]
			public string[] mails;

			public long FindNoPaysFromISO(string iso)
			{
				return 16384;
			}

			/// <summary>
			/// Looks the client up by each address in turn and stops at the first one with a member
			/// number. When none has one, the object loaded for the last address is used, and
			/// IsCreation decides whether placeholder data is set. Non-empty incoming fields then
			/// overwrite, and the client is saved only when something changed. Any error is logged
			/// and raises the flag that keeps the import checkpoint back.
			/// </summary>
			public void Import(LinkApi lnkApi, ContexteMetier ctx)
			{
				string mail = "";

				// Only the first address names, creates and logs the client; a customer with no
				// address is ignored without error.
				if (mails != null && mails.Length > 0)
				{
					mail = mails[0];
				}

				if (mail != "")
				{
					using (ctx.Logs.Do("Importation du client {0}", mail))
					{
						try
						{
							MetierClient cli = null;

                            if (mails != null)
                            {
                                foreach (string tmpmail in mails)
								{
									cli = MetierClient.LoadMail(ctx, tmpmail, null, false);
									var noCli = cli.GetMembreNoMembre();

									if (noCli != null)
									{
										break;
									}
                                }
                            }

							if (cli.IsCreation())
							{
								// Client non trouvé, fourchette d'import
								cli.SetMembreIdent("");
								// A new client gets placeholder names, is marked as head member,
								// and takes the configured store, card type and reference country
								// until the values below replace them.
								cli.SetMembreNom("INCONNU");
								cli.SetMembrePrenom("INCONNU");
								cli.SetMembreMail(mail);
								cli.SetMembreChef(true);
								cli.SetFamilleClientNoMagasin(lnkApi.Configuration.NoMagasinRef);
								cli.SetNoTypeCarte(lnkApi.Configuration.NoTypeCarte);
								cli.SetAdressesNoPays(Convert.ToInt64(lnkApi.Configuration.NoPaysMagRef));
							}

							//on applique les infos collectées

							if (title != null && title != "")
							{
								cli.SetMembreIdent(title);
							}

							if (lastname != null && lastname != "")
							{
								cli.SetMembreNom(lastname);
							}

							if (firstname != null && firstname != "")
							{
								cli.SetMembrePrenom(firstname);
							}

							if (mail != null && mail != "")
							{
								cli.SetMembreMail(mail);
							}

							if (notes != null && notes != "")
							{
								cli.SetMembreMemo(notes);
							}

							if (optin != null)
							{
								// optin starts at 0, so a customer element without optin also
								// takes the client out of list 32768.
								if (optin.Value == 0)
								{
									cli.RemoveListDiffustion(32768);
								}
								else
								{
									cli.AddListDiffustion(32768);
								}
							}

							if (birthday != null)
							{
								// Birthdays with a year of 1900 or earlier are not applied.
								if (birthday.Value.Year > 1900)
								{
									cli.SetMembreDateDeNaissance(birthday);
								}
							}

							if (cli.IsChanged())
							{
								if (cli.IsCreation())
								{
									ctx.Logs.Info("Importation du nouveau client {0}", mail);
								}
								else
								{
									ctx.Logs.Info("Importation des changements pour le client {0}", mail);
								}

								cli.Sauvegarde(ctx, true);
							}
						}
						catch (Exception e)
						{
							ctx.Logs.Error(e, "Erreur lors de l'importation du client {0}", mail);
							// Raising the flag makes ImportChanges keep the previous checkpoint,
							// so the whole batch is requested again on the next run.
							lnkApi._ErreurImport = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// An order element read from the api_pullchanges answer. Import turns it into one sale on
		/// a sales day of the reference store and till. The sale gets item, shipping and wrapping
		/// lines, then payments, vouchers and discounts, and is finally balanced so lines and
		/// payments match.
		/// </summary>
		[XmlRoot("order")]
        public class OrderImport
        {
            [XmlAttribute("id")]
            public int id;

            public string date;
            public string reference;
            public string mail;
            public decimal total_discounts_tax_incl;
            public decimal total_discounts_tax_excl;
            public decimal total_products_tax_incl;
            public decimal total_products_tax_excl;
            public decimal total_shipping_tax_incl;
            public decimal total_shipping_tax_excl;
            public decimal total_shipping_tax_rate;
            public decimal total_wrapping_tax_incl;
            public decimal total_wrapping_tax_excl;
            public decimal total_wrapping_tax_rate;
            public decimal total_tax_incl;
            public decimal total_paid;
            public string payment = "?";

            [XmlArrayItem("voucher")]
            public Voucher[] vouchers;

			[XmlArrayItem("payment")]
			public Payment[] payments;

			[XmlArrayItem("product")]
			public Detail[] details;

            /// <summary>
            /// ean is filled from the sku attribute and gencode from the ean13 attribute, so the
            /// names do not match the XML.
            /// </summary>
            public class Detail
            {
                [XmlAttribute("sku")]
                public string ean = "";

                [XmlAttribute("ean13")]
                public string gencode = "";

                public string warehouse;

                public int qty;
                public decimal tax_rate;
                public decimal product_price_tax_excl;
                public decimal product_price_tax_incl;
                public decimal unit_price_tax_excl;
                public decimal unit_price_tax_incl;
                public decimal total_price_tax_excl;
                public decimal total_price_tax_incl;
                public decimal reduction_percent;
                public decimal reduction_amount_tax_excl;
                public decimal reduction_amount_tax_incl;
            }

            public void Import(LinkApi lnkApi, ContexteMetier ctx)
            {
                // Orders without a reference or lines are skipped without raising the import error
                // flag.
                if (reference == null || details == null)
                {
                    // impossible de traiter ce document.
                    return;
                }

                var conf = lnkApi.Configuration;

                using (ctx.Logs.Do("Importation de la commande #{0}", reference))
                {
                    string libDebit = string.Format("Commande PrestaShop {0} #{1}", conf.CodedNoSite, reference);

                    try
                    {
                        // The tag ties the sale to the site and the shop's order id. A sale
                        // already carrying it means the order was imported, which keeps a
                        // re-pulled batch from duplicating sales.
                        var tag = string.Format("prestashop:{0}/{1}", conf.CodedNoSite, id);
						if (MetierDebit.LoadTag(ctx, tag, true).Count > 0)
						{
							// déjà fait
							return;
						}

						var dateTime = StringSQL.FromSQLDateTime(date).ToLocalTime();

						// The sale date is the first payment's date when there are payments,
						// otherwise the order date, and it is never later than now.
						var dateVteTime = dateTime;
						if (payments != null)
						{
							foreach (var p in payments)
							{
								dateVteTime = StringSQL.FromSQLDateTime(p.date).ToLocalTime();
								break;
							}
						}

						if (dateVteTime > DateTime.Now)
						{
							dateVteTime = DateTime.Now;
						}

						bool okToImport = true;

						// non importé ?
						ctx.SQLReader(string.Format(@"SELECT l.no_ligvte 
                                                FROM ligvte AS l LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) 
                                                WHERE e.date_vte >= '{1}' AND (
                                                    l.libelle ILIKE '{0}' OR 
                                                    l.libelle ILIKE '{0} %' OR 
                                                    l.libelle ILIKE '{0},%' OR 
                                                    l.libelle ILIKE '{0}-%')", FormatString.SqlEscape(string.Format("Commande PrestaShop {0} n°{1}", conf.CodedNoSite, id)), StringSQL.FormatSQLDate(dateVteTime)), result =>
						{
							okToImport = false;
						}, true);

                        if (!okToImport)
                        {
                            return;
                        }

                        ctx.Logs.NF525.Audit140_ImportationDonnees(tag);

                        // on crée d'abord la journée de vente
                        var journee = MetierJourneeVente.AutoCreateVente(ctx, dateVteTime, conf.NoMagasinRef, (short)conf.CodeCaisse);
                        journee.Sauvegarde(ctx, true);

                        ctx.Logs.Info("Importation de la commande #{0} du {1} en date du {2}", reference, dateTime.ToShortDateString(), journee.GetEntVteDateVte().ToShortDateString());

						var debit = journee.CreateDebit(ctx, conf.NoVendeur, false);

						debit.SetLigVteLibelle(libDebit);
						debit.SetLigVteTag(tag);
						debit.SetVenteInternet(true);

						//on tente de lier la commande au client
						if (mail != null && mail.Trim() != "")
                        {
                            var cli = MetierClient.LoadMail(ctx, mail, null, false);

                            var noCli = cli.GetMembreNoMembre();
                            if (noCli != null)
                            {
                                debit.AddCarte(ctx, null, noCli, null, null, null);

                                //on tente de lier la carte de fidélité au client si il n'existe pas une carte dans la commande
                                if (!debit.IsCarte())
                                {
									//on va rechercher la carte du client et on va la lier au débit
									MetierCarteClient carte = new MetierCarteClient(null);
									carte.SetCarteClientDateEmit(dateVteTime);
                                    carte.SetCarteClientNoTypeCarte(ctx, conf.NoTypeCarte);
									carte.SetCarteClientNoMembre(cli.GetMembreNoMembre());
									carte.Sauvegarde(ctx, false);

									debit.AddCarte(ctx, null, cli.GetMembreNoMembre(), null, null, null);
                                }
                            }
                        }

						//on crée les éléments de la commande
						decimal totalLignes = 0;
                        foreach (var detail in details)
                        {
                            var qty = detail.qty;

                            int eantype = -1;
                            string code_found = null;
                            //on récupère la relation en fonction ref ou du code de l'article
                            ctx.SQLReader(string.Format(@"SELECT c.type, c.code, cc.no_critmod, cc.no_libtaille                                            
                                            FROM code AS c
                                            LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code)
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            LEFT JOIN critmod AS cr ON (cr.no_critmod = cc.no_critmod)
                                            LEFT JOIN modele AS m ON (m.no_modele = cr.no_modele)
                                            WHERE ((c.type = 0 AND c.code = '{0}') OR (c.type = 1 AND c.code = '{1}')) AND cc.no_critmod IS NOT NULL AND cc.no_libtaille IS NOT NULL AND lt.libelle <> '.' AND lt.libelle <> ''",
                                FormatString.SqlEscape(detail.ean), FormatString.SqlEscape(detail.gencode), conf.NoPaysMagRef), result =>
                                {
                                    // Once a type 0 (sku) match is seen it is kept; type 1 matches
                                    // only fill in or replace each other until then.
                                    if (eantype != 0)
                                    {
                                        eantype = result.DataReader.GetInt16(0);
                                        code_found = result.DataReader.GetString(1).Trim();
                                    }
                                });

                            // Without a database match, the raw ean13 is tried first and then the
                            // sku.
                            if (code_found == null)
                            {
                                //on récupère le SKU (ref) ou l'ean13 de l'article concerné
                                code_found = detail.gencode;
                                if (code_found == null || code_found.Trim() == "")
                                {
                                    code_found = detail.ean;
                                }
                            }

                            MetierDebit.DetVte dtvte;
                            // A line with no code at all goes on the configured miscellaneous
                            // article at the order's unit price including tax.
                            if (code_found == null || code_found.Trim() == "")
                            {
                                //si on a pas trouvé l'article on utilise l'article divers
                                dtvte = debit.AddDetail(ctx, conf.RFS_Divers.No, qty, detail.product_price_tax_incl);
                            }
                            else
                            {
                                //on crée la ligne de vente articles
                                dtvte = debit.AddDetail(ctx, code_found, ralrifen_GestionStock.QueVeuxTu.TAction.TA_UniteSortie, qty, detail.product_price_tax_incl);
                            }

                            // The rate comes as a percentage: 20 becomes a factor of 1.20.
                            dtvte.Taxe1 = 1 + detail.tax_rate / 100;
                            // The line total is set to the order line's total including tax,
                            // rounded to 2 places, and added to totalLignes. For example, 19.994
                            // becomes 19.99.
                            totalLignes += dtvte.PVT = Math.Round(detail.total_price_tax_incl, 2);
                        }

                        // Shipping and wrapping become single-unit lines on their configured
                        // articles, with their own rates, and only when non-zero.
                        if (total_shipping_tax_incl != 0)
                        {
                            //on crée la ligne de port
                            var dt = debit.AddDetail(ctx, conf.RFS_FraisDePort.No, 1, total_shipping_tax_incl);
                            dt.Taxe1 = 1 + total_shipping_tax_rate / 100;
                            totalLignes += dt.PVT;
                        }

                        if (total_wrapping_tax_incl != 0)
                        {
                            //on crée la ligne de paquet cadeau
                            var dt = debit.AddDetail(ctx, conf.RFS_Emballage.No, 1, total_wrapping_tax_incl);
                            dt.Taxe1 = 1 + total_wrapping_tax_rate / 100;
                            totalLignes += dt.PVT;
                        }

                        decimal modReg = 0;

						// An order without a payment list is handled as one payment of total_paid,
						// of the order's payment type, on the order date.
						if (payments == null || payments.Length < 1)
						{
							payments = new Payment[]
							{
								new Payment
								{
									date = date,
									amount = total_paid,
									type = payment
								}
							};
						}

						foreach (var p in payments)
						{
							// An unknown payment type is logged, and the mode returned when the
							// fallback flag is set is used instead.
							var noItemRglPrest = conf.GetNoReglementFor(ctx, p.type, false);
							if (noItemRglPrest == 0)
							{
								ctx.Logs.Warning(string.Format("Règlement PrestaShop type '{0}' inconnu, utilisation du mode RG en substitut.", p.type));
								noItemRglPrest = conf.GetNoReglementFor(ctx, p.type, true);
							}
							var m = debit.AddModReg(noItemRglPrest, p.amount);

							if (p.transactionId != null && p.transactionId != "")
							{
								m.TransacId = p.transactionId;
							}

							// A non-zero foreign amount records what was paid in the other
							// currency against the amount in store currency.
							if (p.otherCurrencyAmount != 0)
							{
								m.SetDevise(p.otherCurrencyAmount, p.amount);
							}

							modReg += p.amount;
						}

                        if (vouchers != null)
                        {
                            //on applique les bons d'achat
                            foreach (var vchr in vouchers)
                            {
                                // A voucher without a code is booked as a till discount. A coded
                                // one goes through AddBonModReg, and when that gives null it is
                                // booked with the generic voucher mode. Every voucher adds to
                                // modReg.
                                if (vchr.code == null || vchr.code == "")
                                {
                                    debit.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse", true), vchr.amount);
                                    modReg += vchr.amount;
                                }
                                else
                                {
                                    var m = debit.AddBonModReg(ctx, vchr.code);
                                    if (m != null)
                                    {
                                        m.Rg = vchr.amount;

                                        modReg += m.Rg;
                                    }
                                    else
                                    {
                                        debit.AddModReg(conf.GetNoReglementFor(ctx, "voucher", true), vchr.amount);
                                        modReg += vchr.amount;
                                    }
                                }
                            }
                        }

                        //on applique les remises
                        if (total_discounts_tax_incl != 0)
                        {
                            // Order-level discounts are booked as a till-discount payment rather
                            // than as negative lines.
                            debit.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse", true), total_discounts_tax_incl);
                            modReg += total_discounts_tax_incl;
                        }

                        totalLignes = Math.Round(totalLignes, 2);
                        modReg = Math.Round(modReg, 2);

                        //on ajuste les règlements si c'est possible
                        if (totalLignes != modReg)
                        {
                            if (modReg < totalLignes)
                            {
                                //on met un mode de règlement de correction à la baisse
                                debit.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse", true, true), totalLignes - modReg);
                            }
                            else
                            {
                                //on met une ligne de correction à la hausse pour correspondre au règlement
                                debit.AddDetail(ctx, conf.RFS_Divers.No, 1, modReg - totalLignes);
                            }
                        }

                        // Saved only after balancing; any exception above leaves nothing saved for
                        // this debit and raises the import error flag.
                        debit.Sauvegarde(ctx, false);
                    }
                    catch (Exception e)
                    {
                        ctx.Logs.Error(e, "Erreur lors de l'importation de la commande #{0}", reference);
                        lnkApi._ErreurImport = true;
					}
				}
            }

            /// <summary>
            /// A payment element. Type, date, transaction id and foreign amount come from
            /// attributes; the amount comes from the element text.
            /// </summary>
            public class Payment
            {
				[XmlAttribute("type")]
				public string type;

				[XmlAttribute("date")]
                public string date;

				[XmlAttribute("tid")]
                public string transactionId;

				[XmlAttribute("devise")]
                public decimal otherCurrencyAmount;

				[XmlText]
                public decimal amount;

			}

            /// <summary>
            /// A voucher element: the optional code comes from an attribute and the amount from the
            /// text.
            /// </summary>
            public class Voucher
            {
                [XmlAttribute("code")]
                public string code;

                [XmlText]
                public decimal amount;
            }
        }
        #endregion

        /// <summary>
        /// Pulls customers and orders changed since the changes checkpoint and imports each one as
        /// the XML is read. The next checkpoint comes from the answer's date attribute, or else
        /// from the server's Date header. It needs LoadSyncInfos to have run first.
        /// </summary>
        public void ImportChanges(ContexteMetier ctx)
        {
            SyncInfo syncInfo = GetSyncInfo("changes");
            using (ctx.Logs.Do("Téléchargement des modifications des clients et commandes depuis le {0}", syncInfo.LM))
            {
                // une modification qui n'a pu être importée est redemandée à la synchronisation suivante
                string lmPrecedent = syncInfo.LM;
                _ErreurImport = false;
                // The checkpoint text goes into the query unchanged.
                string infos = this.SendToAPI(ctx, string.Format("api_pullchanges&since={0}", syncInfo.LM));

                var readerSettings = new XmlReaderSettings();

                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreProcessingInstructions = true;
                readerSettings.IgnoreWhitespace = true;

                int done = 0;

                using (XmlReader r = XmlReader.Create(new StringReader(infos), readerSettings))
                {
                    // Skips to the changes root; its date attribute, when present, becomes the
                    // next checkpoint.
                    while (r.Read() && r.Name != "changes"){}
                    if (r.Name == "changes")
                    {
                        if (r.AttributeCount > 0)
                        {
                            var d = r.GetAttribute("date");
                            if (d != null)
                            {
                                syncInfo.LM = d;
                            }
                            else
                            {
                                syncInfo.LM = StringSQL.FormatSQLDateTime(_ServerTime.Value);
                            }
                        }
                        else
                        {
                            syncInfo.LM = StringSQL.FormatSQLDateTime(_ServerTime.Value);
                        }
                    }

                    // Walks the document. At depth 1, customers and orders are deserialised and
                    // imported and anything else is stepped over; at other depths the reader moves
                    // on until the end. Deserialize leaves the reader on the node after the
                    // element, so the loop continues without another Read, otherwise the next
                    // sibling would be skipped.
                    while (true)
                    {
						if (r.Depth == 1)
						{
							switch (r.Name)
							{
								case "customer":
									var cli = new XmlSerializer(typeof(CustomerImport)).Deserialize(r) as CustomerImport;
									cli.Import(this, ctx);
									done++;
									break;

								case "order":
									var order = new XmlSerializer(typeof(OrderImport)).Deserialize(r) as OrderImport;
									order.Import(this, ctx);
									done++;
									break;

								default:
									r.Read();
									break;
							}

							continue;
						}
						else
						{
							if (r.Read())
							{
								continue;
							}
						}

						break;
					}
                }

                if (_ErreurImport)
                {
                    // Orders already imported in the rolled-back range are skipped on the next
                    // pull by their tag.
                    syncInfo.LM = lmPrecedent;
                }

                // Nothing is written when no element was handled; otherwise the new or restored
                // checkpoint is saved.
                if (done > 0)
                {
                    SaveSyncInfos(ctx);
                }
            }
        }
        #endregion

        #region Synchronisation vers PrestaShop

        /// <summary>
        /// Writes a voucher element for every voucher changed since the bons checkpoint, or whose
        /// member changed. The published column chooses between a full description and a deleted
        /// marker. A voucher is published when it has a positive amount or percentage, is of one of
        /// the three sent types, was not returned, is not in quarantine, and, when tied to a
        /// member, that member has a mail and is not in quarantine.
        /// </summary>
        void PrepareBons(ExecuteOnStreamArgs args)
		{
			using (args.ctx.Logs.Do("Préparation des informations des bons"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("bons"), "b", "m");

				var xmlOutput = args.xmlOutput;

				// bons (on envoie uniquement les bons non utilisés)
				args.ctx.SQLReader(string.Format(@"SELECT 
                                                    COALESCE(m.mail, '') AS mail,
                                                    c.code,
                                                    b.date_emis,
                                                    b.date_validite,
                                                    b.montant,
                                                    b.pourcentage,
                                                    b.libelle,
                                                    b.type_bon, 
                                                    mo.nom AS monnaie_nom,
                                                    mo.symbole AS monnaie_symbole,
                                                    mo.code_int AS monnaie_code,
                                                        (   
                                                            (b.montant > 0 OR (b.pourcentage IS NOT NULL AND b.pourcentage > 0)) AND
                                                            (b.no_membre IS NULL OR (b.no_membre IS NOT NULL AND m.mail <> '' AND m.mail IS NOT NULL AND m.quarantaine = 0)) AND                                                             
                                                            b.n_retour = 0 AND 
                                                            b.date_retour IS NULL AND 
                                                            b.quarantaine = 0 AND 
                                                            b.type_bon IN ({0})                                                            
                                                        ) AS published
                                                    FROM bon AS b 
                                                        LEFT JOIN membre AS m ON (m.no_membre = b.no_membre)
                                                        LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
                                                        LEFT JOIN monnaies AS mo ON (mo.no_monnaies = b.no_monnaies)
                                                        LEFT JOIN code AS c ON (c.no_code = b.no_code)                                    
                                                    WHERE {1}", StringSQL.GenerationIN((int)TypeBon.Avoir, (int)TypeBon.Reduction, (int)TypeBon.CarteFid), sync.GetSQLWhere()), row =>
				{
					var dr = row.DataReader;

					xmlOutput.WriteStartElement("voucher");

					xmlOutput.WriteAttributeString("ref", dr.GetString("code").Trim());
					xmlOutput.WriteAttributeString("for", dr.GetString("mail"));

					if (dr.GetBoolean("published"))
					{
						xmlOutput.WriteElementString("name", dr.GetString("libelle"));
						xmlOutput.WriteElementString("type", dr.GetString("type_bon"));

						xmlOutput.WriteElementString("emit_date", StringSQL.FormatSQLDate(dr.GetDateTime("date_emis")));

						var validUntil = StringSQL.FormatSQLDate(dr.GetDateTime("date_validite"));

						// Text comparison: validity dates formatted before 1980 are left out.
						if (validUntil.CompareTo("1980") > 0)
						{
							xmlOutput.WriteElementString("valid_until", validUntil);
						}

						var pourcentage = dr.GetString("pourcentage");

						// A percentage is stored as a fraction and sent multiplied by 100 with two
						// decimals, so 0.15 gives 15.00. Otherwise the fixed amount is sent with
						// its currency code, symbol and name.
						if (pourcentage != null && pourcentage != "" && pourcentage != "0")
						{
							xmlOutput.WriteElementString("percentage", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", Convert.ToDecimal(pourcentage) * 100));
						}
						else
						{
                            xmlOutput.WriteElementString("amount", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", dr.GetDecimal("montant")));

							xmlOutput.WriteStartElement("currency");
                            xmlOutput.WriteAttributeString("code", dr.GetString("monnaie_code").Trim());
                            xmlOutput.WriteAttributeString("symb", dr.GetString("monnaie_symbole").Trim());
                            xmlOutput.WriteValue(dr.GetString("monnaie_nom"));
							xmlOutput.WriteEndElement();
						}
					}
					else
					{
						xmlOutput.WriteAttributeString("deleted", "1");
					}

					xmlOutput.WriteEndElement();
				});

				// Only the in-memory checkpoint moves; Execute saves it after the upload succeeds.
				sync.Commit();
			}
		}

		/// <summary>
		/// Writes one customer element per member with a mail who changed since the clients
		/// checkpoint, through either the member or the family row. Quarantined members and
		/// families are excluded, and rows come in mail order.
		/// </summary>
		void PrepareClient(ExecuteOnStreamArgs args)
		{
			using (args.ctx.Logs.Do("Préparation des informations des clients"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("clients"), "m", "fc");

				// clients
				var xmlOutput = args.xmlOutput;

				int done = 0;

				// The optin column tells whether the member is in diffusion list 32768, the same
				// list CustomerImport updates. CritAnniv chooses the suffix of the day, month and
				// year columns read as the birthday.
				args.ctx.SQLReader(string.Format(@"SELECT 
                                    m.mail, m.ident, m.nom, m.prenom, m.tel1, m.tel2, m.sexe, m.memo, fc.date_create, EXISTS(SELECT no_membre FROM clidiffusionlien WHERE no_clidiffusion = {2} AND no_membre = m.no_membre) AS optin, m.jj{1} AS birthday, m.mm{1} AS birthmonth, m.aa{1} AS birthyear, 
                                    (m.quarantaine = 0 AND fc.quarantaine = 0) AS published
                                FROM membre AS m
                                    LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
                                WHERE
                                    m.quarantaine = 0 AND fc.quarantaine = 0 AND
                                    {0} AND mail IS NOT NULL AND mail <> ''
                                ORDER BY mail", sync.GetSQLWhere(), Configuration._SpecificConfig.CritAnniv, 32768), row =>
				{
					var dr = row.DataReader;

					xmlOutput.WriteStartElement("customer");

					xmlOutput.WriteAttributeString("mail", dr.GetString("mail"));

					if (dr.GetBoolean("published"))
					{
						if (dr.GetString("ident") != "")
						{
							xmlOutput.WriteElementString("title", dr.GetString("ident").ToUpper());
						}

						xmlOutput.WriteElementString("lastname", dr.GetString("nom").ToUpper());
						// Last names and titles are sent in upper case; first names go through
						// StylePrenom.
						xmlOutput.WriteElementString("firstname", FormatString.StylePrenom(dr.GetString("prenom")));
						xmlOutput.WriteElementString("phone", dr.GetString("tel1"));
						xmlOutput.WriteElementString("mobile", dr.GetString("tel2"));
						xmlOutput.WriteElementString("optin", dr.GetBoolean("optin") ? "1" : "0");
                        xmlOutput.WriteElementString("memo", dr.GetString("memo"));

                        // The birthday is built by adding offsets to the base date. The year is
                        // added only when it lies after 1800 and not after the current year; month
                        // and day are added only when in range, and month or day 1 add nothing.
                        // Example: year 1990, month 6, day 15 add 190 years, 5 months and 14 days.
                        DateTime birthday = new DateTime(1800, 1, 1);

                        if (dr.GetInt32("birthyear") > 1800)
                        {
                            if (dr.GetInt32("birthyear") <= DateTime.Now.Year)
                            {
                                birthday = birthday.AddYears(dr.GetInt32("birthyear") - 1800);
                            }
                        }
                        if (dr.GetInt32("birthmonth") > 1 && dr.GetInt32("birthmonth") <= 12)
                        {
                            birthday = birthday.AddMonths(dr.GetInt32("birthmonth") - 1);
                        }
                        if (dr.GetInt32("birthday") > 1 && dr.GetInt32("birthday") <= 31)
                        {
                            birthday = birthday.AddDays(dr.GetInt32("birthday") - 1);
                        }

                        // A member with no usable year keeps the base year and gets no birthdate
                        // element.
                        if (birthday.Year > 1900)
                        {
                            xmlOutput.WriteElementString("birthdate", StringSQL.FormatSQLDate(birthday));
                        }

                        xmlOutput.WriteElementString("date_add", StringSQL.FormatSQLDate(dr.GetDateTime("date_create")));
					}
					else
					{
						xmlOutput.WriteAttributeString("deleted", "1");
					}

					xmlOutput.WriteEndElement();

					done++;
				});

				if (done > 0)
				{
					args.ctx.Logs.Info("{0} clients préparés", done);
				}
				sync.Commit();
			}
		}

		/// <summary>
		/// Adds to productsList the model numbers reached from rows of table elt changed since the
		/// checkpoint. Example: elt niveau1 with si builds SELECT e.no_niveau1 FROM niveau1 AS e,
		/// joined to si_niveau1 for this site, WHERE GREATEST(e.t_lastmodif, se.t_lastmodif)::TEXT
		/// &gt; the checkpoint. That subquery fills the {0} of modeleQuery. With the bare {0} query
		/// used for modele, the subquery itself returns the model numbers.
		/// </summary>
		private void PrepareCatalogAddProductIf(ContexteMetier ctx, HashSet<long> productsList, SyncInfo syncInfo, string modeleQuery, string elt, bool si = true, string lastmodifField = "t_lastmodif", string si_lastmodifField = "t_lastmodif")
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT e.no_");
			sb.Append(elt);
			sb.Append(" FROM ");
			sb.Append(elt);
			sb.Append(" AS e ");

			if (si)
			{
				sb.AppendFormat(" LEFT JOIN si_{0} AS se ON (se.no_{0} = e.no_{0} AND se.no_si_site = {1})", elt, Configuration.NoSite);
			}

			sb.Append(" WHERE ");
			sb.AppendFormat("{0} > '{1}'", (si ? string.Format("GREATEST(e.{0}, se.{1})::TEXT" ,lastmodifField, si_lastmodifField) : string.Format("e.{0}::TEXT", lastmodifField)), syncInfo.LM);

			foreach (var noModele in ctx.SqlQueryListInt64(string.Format(modeleQuery, sb.ToString())))
			{
				productsList.Add(noModele);
			}
		}

		/// <summary>
		/// Loads the tax cache once per instance. For each tax group it keeps the highest rate
		/// valid now, for the reference country, with ordre 1, where neither the rate nor the tax
		/// is in quarantine.
		/// </summary>
		void LoadTauxTVA(RepGestionBase.ContexteMetier ctx)
		{
			//-- on précharge les taux de taxe pour ne pas tout recalculer ligne par ligne. plus performant => MetierTaxe
			if (_TauxTaxes == null)
			{
				_TauxTaxes = new Dictionary<string, decimal>();

				ctx.SQLReader(string.Format(@"SELECT t.no_groupe_taxe AS id, MAX(tt.taux) AS tx FROM tauxtaxe AS tt LEFT JOIN taxe AS t ON (t.no_taxe = tt.no_taxe) WHERE tt.quarantaine = 0 AND NOW() >= tt.date_debut AND NOW() < tt.date_fin AND t.no_pays = {0} AND t.ordre = 1 AND t.quarantaine = 0 GROUP BY t.no_groupe_taxe", Configuration.NoPaysMagRef), row =>
				{
					_TauxTaxes.Add(row.DataReader.GetString("id"), row.DataReader.GetDecimal("tx"));
				});
			}
		}

		/// <summary>
		/// Returns the rate of a tax group as a fraction. It throws if LoadTauxTVA was not called
		/// first, and gives 0 for an unknown group, which leaves prices unchanged when callers
		/// divide by 1 + rate. Example: a rate of 0.20 turns 12.00 including tax into 10.00.
		/// </summary>
		decimal GetTauxTVA(string noGroupTaxes)
		{
			if (_TauxTaxes == null)
			{
				throw new Exception("les taxes n'ont pas été préchargées");
			}

			if (_TauxTaxes.ContainsKey(noGroupTaxes))
			{
				return _TauxTaxes[noGroupTaxes];
			}

			return 0;
		}

		/// <summary>
		/// Writes the product elements, then the stock, promotion, brand, category, collection,
		/// season and classification sections those products need. Products come from the given
		/// list or, when none is given, from every change source since the produits checkpoint.
		/// Only the checkpoint-driven form moves that checkpoint.
		/// </summary>
		void PrepareCatalog(ExecuteOnStreamArgs args, IEnumerable<long> products = null)
		{
			#region Variables

			var xmlOutput = args.xmlOutput;

			var modeles = new HashSet<string>();

			var manufacturers = new HashSet<string>();

			var classifications = new HashSet<string>();

			var categories1 = new HashSet<string>();

			var categories2 = new HashSet<string>();

			var categories3 = new HashSet<string>();

			var categories4 = new HashSet<string>();

			var collections = new HashSet<string>();

			HashSet<long> critmodsToDo;

			var saisons = new HashSet<string>();

			#endregion

			using (args.ctx.Logs.Do("Préparation des informations des produits"))
			{
				args.ctx.Logs.DoStep("calcul travail à faire");

				Syncer sync = null;

				HashSet<long> productsList = new HashSet<long>();

                //on ajoute la liste des produits avec la fonction si la variable n'est pas définie. Sinon on se sert des produits déjà définis
                if (products != null)
                {
                    foreach (var noProduit in products)
                    {
                        productsList.Add(noProduit);
                    }
                }
                else
                {
                    // With no explicit list, a model is resent when anything it depends on
                    // changed: sizes, the four levels, variants, articles, collections, the model
                    // itself, or its photo sequence.
                    sync = new Syncer(args.ctx, GetSyncInfo("produits"), "mo");

                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critcode AS cc LEFT JOIN critmod AS c ON (c.no_critmod = cc.no_critmod) WHERE cc.no_libtaille IN ({0})", "libtaille", false);
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau1 IN ({0})", "niveau1");
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau2 IN ({0})", "niveau2");
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau3 IN ({0})", "niveau3");
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau4 IN ({0})", "niveau4");

                    // Variants compare t_lastmaj on the base table with t_lastmodif on the site
                    // table. Articles use only their insertion time, so a new article pulls its
                    // model in.
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_critmod IN ({0})", "critmod", true, "t_lastmaj", "t_lastmodif");
                    PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM article AS a LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) WHERE a.no_article IN ({0})", "article", false, "t_dateinsert", "t_lastmodif");                                        

					PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"SELECT c.no_modele FROM critmod AS c WHERE c.no_collection IN ({0})", "collection", false);
					PrepareCatalogAddProductIf(args.ctx, productsList, sync.SyncInfo, @"{0}", "modele");

					// A model is also resent when any photo, sequence link or sequence of its
					// variants' photo sequences changed.
					string sqlQuery = string.Format(@"SELECT c.no_modele FROM critmod AS c WHERE c.no_sequencephoto IN (
                                                SELECT s.no_sequencephoto
                                                FROM photo AS p
                                                LEFT JOIN listesequencephoto AS lsp ON(lsp.no_photo = p.no_photo) 
                                                LEFT JOIN sequencephoto AS s ON(s.no_sequencephoto = lsp.no_sequencephoto) 
                                                WHERE {0} > '{1}'
                                            )", "GREATEST(s.t_lastmodif, lsp.t_lastmodif, p.t_lastmodif)::TEXT", sync.SyncInfo.LM);
					foreach (var noModele in args.ctx.SqlQueryListInt64(sqlQuery))
					{
						productsList.Add(noModele);
					}
				}

				// The set feeds the queue, so a model reached through several change sources is
				// sent only once.
				var modelesQueue = new Queue<long>(productsList);

                productsList = null;

				critmodsToDo = new HashSet<long>();

				LoadTauxTVA(args.ctx);

				if (args.classificationManager == null)
				{
					args.classificationManager = new ClassificationManager(args.ctx, Configuration.NoSite);
				}

				int done = 0;
				int todo = modelesQueue.Count;

				// The product key is the model number alone, or the model number with the
				// _ModeleDefinition level numbers appended after dashes. With levels 1 and 2, one
				// model becomes one product per combination of those two levels.
				string expressionSQLModeleDef = "mo.no_modele";

                if (Configuration._SpecificConfig._ModeleDefinition != null && Configuration._SpecificConfig._ModeleDefinition.Length > 0)
                {
                    expressionSQLModeleDef = "CONCAT(" + expressionSQLModeleDef + "::VARCHAR";
                    foreach (var def in Configuration._SpecificConfig._ModeleDefinition)
                    {
                        expressionSQLModeleDef += ", '-', crit.no_niveau" + def.ToString() + "::VARCHAR";
                    }
                    expressionSQLModeleDef += ")";
                }

                while (modelesQueue.Count > 0)
				{
					args.ctx.Logs.DoStep("{0}/{1} ({2}%)", done, todo, done * 100 / todo);

					var noModelesList = new List<long>();

					while (noModelesList.Count < QueueIterationCount && modelesQueue.Count > 0)
					{
						noModelesList.Add(modelesQueue.Dequeue());
					}

					if (noModelesList.Count > 0)
					{
						InfoModele currentModele = null;

						args.ctx.SQLReader(string.Format(@"SELECT 
                                            {4} AS no, 
                                            crit.no_critmod, art.no_article,
                                            (art.no_article IN ({2})) AS published,

                                            (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 0) AS ref,
                                            (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON (ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 1) AS ean13,
                                
                                            lt.libelle AS lt_libelle, lt.ordre AS lt_ordre, mo.poids AS mo_poids, mo.volume AS mo_volume, mo.ecotaxeht AS mo_ecotaxeht, simo.description AS simo_description,
                                            grtaille.libelle AS grtaille_libelle,
                                            simo.summary AS simo_summary,
                                            mo.no_groupe_taxe AS mo_taxes, mo.flag AS mo_flag,
                                            mo.no_modele AS mo_no_modele,
                                            mo.code_modele AS mo_code_modele, simo.libelle AS simo_libelle, mo.libelle AS mo_libelle, 
                                            ma.no_marque AS ma_no_marque, ma.nom AS ma_nom, sima.libelle as sima_libelle,
                                            mo.no_classification AS mo_no_classification,
                                            cat1.no_categorie1 AS cat1_no_categorie1, cat1.libelle AS cat1_libelle, sicat1.libelle AS sicat1_libelle, 
                                            cat2.no_categorie2 AS cat2_no_categorie2, cat2.libelle AS cat2_libelle, sicat2.libelle AS sicat2_libelle, 
                                            cat3.no_categorie3 AS cat3_no_categorie3, cat3.libelle AS cat3_libelle, sicat3.libelle AS sicat3_libelle, 
                                            cat4.no_categorie4 AS cat4_no_categorie4, cat4.libelle AS cat4_libelle, sicat4.libelle AS sicat4_libelle,

                                            niv1.no_niveau1 AS niv1_no_niveau1, niv1.libelle AS niv1_libelle, siniv1.libelle AS siniv1_libelle, siniv1.generic_name AS siniv1_generic_name, siniv1.code_couleur AS siniv1_code_couleur,
                                            niv2.no_niveau2 AS niv2_no_niveau2, niv2.libelle AS niv2_libelle, siniv2.libelle AS siniv2_libelle, siniv2.generic_name AS siniv2_generic_name, siniv2.code_couleur AS siniv2_code_couleur,
                                            niv3.no_niveau3 AS niv3_no_niveau3, niv3.libelle AS niv3_libelle, siniv3.libelle AS siniv3_libelle, siniv3.generic_name AS siniv3_generic_name, siniv3.code_couleur AS siniv3_code_couleur,
                                            niv4.no_niveau4 AS niv4_no_niveau4, niv4.libelle AS niv4_libelle, siniv4.libelle AS siniv4_libelle, siniv4.generic_name AS siniv4_generic_name, siniv4.code_couleur AS siniv4_code_couleur,
                                            col.no_collection AS col_no_collection, col.libelle AS col_libelle,
                                            saison.no_saison AS saison_no_saison, saison.libelle AS saison_libelle,

                                            art.pva AS art_pva, art.pa AS art_paht,
                                            (SELECT STRING_AGG(CONCAT(th.no_theme::TEXT, ';', th.quarantaine::TEXT, ';', REPLACE(th.libelle, ';', ',') , ';', REPLACE(sith.libelle, ';', ','), ';', gt.no_groupetheme::TEXT, ';', gt.quarantaine::TEXT, ';', REPLACE(gt.libelle, ';', ',')), '¤') 
                                                FROM thememodele AS tm 
                                                LEFT JOIN theme As th ON (th.no_theme = tm.no_theme)
                                                LEFT JOIN si_theme As sith ON (sith.no_theme = th.no_theme AND sith.no_si_site = {0})
                                                LEFT JOIN groupetheme As gt ON (gt.no_groupetheme = th.no_groupetheme)
                                                WHERE tm.no_modele = mo.no_modele) AS themes,

                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = crit.no_sequencephoto) AS photos

                                        FROM article AS art
                                            LEFT JOIN libtaille AS lt ON (lt.no_libtaille = art.no_libtaille)
                                            LEFT JOIN grille_taille AS grtaille ON (grtaille.no_grille_taille = lt.no_grille_taille)
                                            LEFT JOIN critmod AS crit ON (crit.no_critmod = art.no_critmod)

                                            LEFT JOIN niveau1 AS niv1 ON (niv1.no_niveau1 = crit.no_niveau1)
                                            LEFT JOIN niveau2 AS niv2 ON (niv2.no_niveau2 = crit.no_niveau2)
                                            LEFT JOIN niveau3 AS niv3 ON (niv3.no_niveau3 = crit.no_niveau3)
                                            LEFT JOIN niveau4 AS niv4 ON (niv4.no_niveau4 = crit.no_niveau4)
                                            LEFT JOIN collection AS col ON (col.no_collection = crit.no_collection)
                                            LEFT JOIN saison ON (saison.no_saison = crit.no_saison)

                                            LEFT JOIN modele AS mo ON (mo.no_modele = crit.no_modele)
                                            LEFT JOIN marque AS ma ON (ma.no_marque = mo.no_marque)
                                            LEFT JOIN categorie1 AS cat1 ON (cat1.no_categorie1 = mo.no_categorie1)
                                            LEFT JOIN categorie2 AS cat2 ON (cat2.no_categorie2 = mo.no_categorie2)
                                            LEFT JOIN categorie3 AS cat3 ON (cat3.no_categorie3 = mo.no_categorie3)
                                            LEFT JOIN categorie4 AS cat4 ON (cat4.no_categorie4 = mo.no_categorie4)                                            

                                            LEFT JOIN si_critmod AS sicrit ON (sicrit.no_critmod = crit.no_critmod AND sicrit.no_si_site = {0})
                                            LEFT JOIN si_niveau1 AS siniv1 ON (siniv1.no_niveau1 = crit.no_niveau1 AND siniv1.no_si_site = {0})
                                            LEFT JOIN si_niveau2 AS siniv2 ON (siniv2.no_niveau2 = crit.no_niveau2 AND siniv2.no_si_site = {0})
                                            LEFT JOIN si_niveau3 AS siniv3 ON (siniv3.no_niveau3 = crit.no_niveau3 AND siniv3.no_si_site = {0})
                                            LEFT JOIN si_niveau4 AS siniv4 ON (siniv4.no_niveau4 = crit.no_niveau4 AND siniv4.no_si_site = {0})
                                            LEFT JOIN si_modele AS simo ON (simo.no_modele = mo.no_modele AND simo.no_si_site = {0})
                                            LEFT JOIN si_marque AS sima ON (sima.no_marque = ma.no_marque AND sima.no_si_site = {0})
                                            LEFT JOIN si_categorie1 AS sicat1 ON (sicat1.no_categorie1 = cat1.no_categorie1 AND sicat1.no_si_site = {0})
                                            LEFT JOIN si_categorie2 AS sicat2 ON (sicat2.no_categorie2 = cat2.no_categorie2 AND sicat2.no_si_site = {0})
                                            LEFT JOIN si_categorie3 AS sicat3 ON (sicat3.no_categorie3 = cat3.no_categorie3 AND sicat3.no_si_site = {0})
                                            LEFT JOIN si_categorie4 AS sicat4 ON (sicat4.no_categorie4 = cat4.no_categorie4 AND sicat4.no_si_site = {0})
                                        WHERE
                                            mo.no_modele IN ({1}) AND art.no_magasin = {3}
                                        ORDER BY mo.no_modele, art.no_critmod, lt.ordre", Configuration.NoSite, StringSQL.GenerationIN(noModelesList), GetSQLPublishedProducts("article.no_article"), Configuration.NoMagasinRef, expressionSQLModeleDef), row =>
						{
							IDataReader data = row.DataReader;

							if (currentModele == null || currentModele.No != data.GetString("no"))
							{
								if (currentModele != null)
								{
									currentModele.Render(xmlOutput);
								}

								currentModele = new InfoModele(this, row.DataReader, args.photosManager, args.classificationManager);
							}

							currentModele.Add(data);

							// Every variant seen, published or not, has its stock refreshed by
							// PrepareStock below.
							critmodsToDo.Add(data.GetInt64("no_critmod"));

							// Published rows collect the brands, categories, collections, seasons
							// and classifications in use, so those are resent even when they did
							// not change.
							if (data.GetBoolean("published"))
							{
								modeles.Add(data.GetString("mo_no_modele"));
								manufacturers.Add(data.GetString("ma_no_marque"));
								categories1.Add(data.GetString("cat1_no_categorie1"));
								categories2.Add(data.GetString("cat2_no_categorie2"));
								categories3.Add(data.GetString("cat3_no_categorie3"));
								categories4.Add(data.GetString("cat4_no_categorie4"));
								collections.Add(data.GetString("col_no_collection"));
								saisons.Add(data.GetString("saison_no_saison"));
								classifications.Add(data.GetString("mo_no_classification"));
							}
						});

						if (currentModele != null)
						{
							currentModele.Render(xmlOutput);
						}

						done += noModelesList.Count;
					}
				}

				if (done > 0)
				{
					args.ctx.Logs.Info("{0} modèles préparés", done);
				}

				// The dependent sections follow the products in the same document. PrepareStock
				// records the variants it writes in StockDone, so a later stock pass in the same
				// run skips them.
				PrepareStock(args, critmodsToDo);
				PreparePromos(args, modeles);

				// Marques
				PrepareManufacturer(args, manufacturers);

				// Catégories
				PrepareCategorie(args, 1, categories1);
				PrepareCategorie(args, 2, categories2);
				PrepareCategorie(args, 3, categories3);
				PrepareCategorie(args, 4, categories4);

				// Collections
				PrepareCollections(args, collections);
				// Saisons
				PrepareSaisons(args, saisons);

				// Classifications
				PrepareClassification(args, classifications);

				// Only a checkpoint-driven run moves the produits checkpoint; an explicit list
				// leaves it untouched.
				if (sync != null)
				{
					sync.Commit();
				}
			}
		}

		/// <summary>
		/// Writes one manufacturer element for every brand changed since the marques checkpoint or
		/// named in includeList; an empty list becomes IN (0) so the SQL stays valid. A brand is
		/// published when a published article's model carries it. Its name prefers the site label
		/// over the base name, and its photo ids are registered for upload when the module accepts
		/// photos.
		/// </summary>
		void PrepareManufacturer(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
		{
			using (args.ctx.Logs.Do("Préparation des informations des marques"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("marques"), "m", "sim");

				var xmlOutput = args.xmlOutput;

				// marques
				args.ctx.SQLReader(string.Format(@"SELECT m.no_marque AS m_no_marque, m.nom AS m_nom, sim.libelle AS sim_libelle, sim.description,
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sim.no_sequencephoto) AS photos,
                                            m.no_marque IN ({2}) AS published
                            FROM marque AS m 
                                LEFT JOIN si_marque AS sim ON (sim.no_marque = m.no_marque AND sim.no_si_site = {1})
                            WHERE
                                {0} OR m.no_marque IN ({3})
                            ORDER BY sim.libelle, m.nom", sync.GetSQLWhere(), Configuration.NoSite, GetSQLPublishedProducts("modele.no_marque"), (includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")), row =>
						{
							var dr = row.DataReader;

							xmlOutput.WriteStartElement("manufacturer");

							xmlOutput.WriteAttributeString("ref", dr.GetString("m_no_marque"));

							if (dr.GetBoolean("published"))
							{
								xmlOutput.WriteElementString("name", dr.GetFirstNonEmpty("sim_libelle", "m_nom"));
								xmlOutput.WriteElementString("description", dr.GetString("description"));

                                if (_Informations.accept_photos > 0)
                                {
                                    xmlOutput.WriteElementString("photos", dr.GetString("photos"));

                                    args.photosManager.Add(dr.GetString("photos"));
                                }
							}
							else
							{
								xmlOutput.WriteAttributeString("deleted", "1");
							}

							xmlOutput.WriteEndElement();
						});

				sync.Commit();
			}
		}

		/// <summary>
		/// Writes seasons, as category elements of type season, for rows changed since the saisons
		/// checkpoint or named in includeList. A season is published when a published article's
		/// variant uses it.
		/// </summary>
		void PrepareSaisons(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
		{
			using (args.ctx.Logs.Do("Préparation des informations des saisons"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("saisons"), "t");

				var xmlOutput = args.xmlOutput;

				args.ctx.SQLReader(string.Format(@"SELECT t.no_saison, t.libelle, t.no_saison IN ({1}) AS published FROM saison AS t WHERE {0} OR t.no_saison IN ({2})", sync.GetSQLWhere(), GetSQLPublishedProducts("critmod.no_saison"), (includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")), row =>
				{
					var dr = row.DataReader;

					xmlOutput.WriteStartElement("category");

					xmlOutput.WriteAttributeString("type", "season");
					xmlOutput.WriteAttributeString("ref", dr.GetString("no_saison"));

					if (dr.GetBoolean("published"))
					{
						xmlOutput.WriteElementString("name", dr.GetString("libelle"));
					}
					else
					{
						xmlOutput.WriteAttributeString("deleted", "1");
					}

					xmlOutput.WriteEndElement();
				});

				sync.Commit();
			}
		}

		/// <summary>
		/// Writes collections, as category elements of type collection, for rows changed since the
		/// collections checkpoint or named in includeList. A collection is published when a
		/// published article's variant uses it.
		/// </summary>
		void PrepareCollections(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
		{
			using (args.ctx.Logs.Do("Préparation des informations des collections"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("collections"), "t");

				var xmlOutput = args.xmlOutput;

				args.ctx.SQLReader(string.Format(@"SELECT t.no_collection, t.libelle, t.no_collection IN ({1}) AS published FROM collection AS t WHERE {0} OR t.no_collection IN ({2})", sync.GetSQLWhere(), GetSQLPublishedProducts("critmod.no_collection"), (includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")), row =>
				{
					var dr = row.DataReader;

					xmlOutput.WriteStartElement("category");

					xmlOutput.WriteAttributeString("type", "collection");
					xmlOutput.WriteAttributeString("ref", dr.GetString("no_collection"));

					if (dr.GetBoolean("published"))
					{
						xmlOutput.WriteElementString("name", dr.GetString("libelle"));
					}
					else
					{
						xmlOutput.WriteAttributeString("deleted", "1");
					}

					xmlOutput.WriteEndElement();
				});

				sync.Commit();
			}
		}

		/// <summary>
		/// Writes the classification tree in two passes. The first selects classifications that
		/// changed or are in use and closes the set over their ancestors. The second writes every
		/// collected classification, parents first.
		/// </summary>
		void PrepareClassification(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
		{
			using (args.ctx.Logs.Do("Préparation des informations des classifications de produits"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("classification"), "cl", "sicl");

				var xmlOutput = args.xmlOutput;

				//on récupère toute les classifications que l'on envoi à Prestashop, on récupère aussi les logo et description des classifications
				//si un modèle est quarantaine on envoi quand même la classification si il contenait auparavant des produit eux activé (pour la mise en quarantaine des classifications Prestashop)

				if (includeList == null)
				{
					includeList = new HashSet<string>();
				}

				if (args.classificationManager == null)
				{
					args.classificationManager = new ClassificationManager(args.ctx, Configuration.NoSite);
				}

				args.ctx.SQLReader(string.Format(@"SELECT cl.no_classification, cl.no_classification IN ({2}) AS published 
                            FROM classification AS cl 
                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {0})
                            WHERE {1} OR cl.no_classification IN ({3})", Configuration.NoSite, sync.GetSQLWhere(), GetSQLPublishedProducts("modele.no_classification"), includeList.Count > 0 ? string.Join(", ", includeList) : "0"), row =>
				{
					// Each selected classification and all its ancestors go into includeList. A
					// published one is marked, and the mark climbs to every ancestor, so a parent
					// whose only published content sits in a child still goes out published.
					var nc = row.DataReader.GetString("no_classification");

					includeList.Add(nc);

					var ic = args.classificationManager.GetInfoCategory(nc);

					if (ic != null && row.DataReader.GetBoolean("published"))
					{
						ic.SetPublished();
					}

					while (ic != null)
					{
						includeList.Add(ic.No);

						ic = ic.Parent;
					}
				}
				);

				if (includeList.Count > 0)
				{
					// Ordering by level puts parents before children. The published mark held by
					// the shared ClassificationManager decides between full data and a deleted
					// marker, and marks set earlier in the same run are never cleared.
					args.ctx.SQLReader(string.Format(@"SELECT cl.no_classification AS cl_no_classification, cl.libelle AS cl_libelle, sicl.libelle AS sicl_libelle, cl.no_classificationlien AS no_lien,                                            
                                            sicl.description,
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sicl.no_sequencephoto) AS photos
                            FROM classification AS cl
                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {1})
                            WHERE
                                cl.no_classification IN ({0})
                            ORDER BY cl.t_niveau, sicl.libelle, cl.libelle", StringSQL.GenerationIN(includeList), Configuration.NoSite), row =>
					{
						var dr = row.DataReader;

						string no = dr.GetString("cl_no_classification");

						xmlOutput.WriteStartElement("category");

						xmlOutput.WriteAttributeString("type", "c");
						xmlOutput.WriteAttributeString("ref", no);

						var info = args.classificationManager.GetInfoCategory(no);

						if (info != null && info.Published)
						{
							xmlOutput.WriteElementString("parent", dr.GetString("no_lien"));
							xmlOutput.WriteElementString("name", dr.GetFirstNonEmpty("sicl_libelle", "cl_libelle"));
							xmlOutput.WriteElementString("description", dr.GetString("description"));

                            if (_Informations.accept_photos > 0)
                            {
                                xmlOutput.WriteElementString("photos", dr.GetString("photos"));

                                args.photosManager.Add(dr.GetString("photos"));
                            }
						}
						else
						{
							xmlOutput.WriteAttributeString("deleted", "1");
						}

						xmlOutput.WriteEndElement();
					});
				}

				sync.Commit();
			}
		}

		/// <summary>
		/// Writes one of the four category tables, chosen by noCategory (categorie1 to categorie4),
		/// with its own checkpoint. A category is published when a published article's model uses
		/// it.
		/// </summary>
		void PrepareCategorie(ExecuteOnStreamArgs args, int noCategory, HashSet<string> includeList = null)
		{
			using (args.ctx.Logs.Do("Préparation des informations des catégories {0}", noCategory))
			{
				string elt = "categorie" + noCategory.ToString();

				var sync = new Syncer(args.ctx, GetSyncInfo(elt), "c", "sic");

				var xmlOutput = args.xmlOutput;

				// catégories && sous-catégories
				args.ctx.SQLReader(string.Format(@"SELECT c.no_{0} AS c_no, c.libelle AS c_libelle, sic.libelle AS sic_libelle, sic.description AS sic_description, sic.summary AS sic_summary, 
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sic.no_sequencephoto) AS photos,
                                            c.no_{0} IN ({3}) AS published
                            FROM {0} AS c
                                LEFT JOIN si_{0} AS sic ON (sic.no_{0} = c.no_{0} AND sic.no_si_site = {1})
                            WHERE
                                {2} OR c.no_{0} IN ({4})
                            ", elt, Configuration.NoSite, sync.GetSQLWhere(), GetSQLPublishedProducts("modele.no_" + elt), (includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")), row =>
					{
						var dr = row.DataReader;

						var sic_libelle = dr.GetFirstNonEmpty("sic_libelle", "c_libelle");

						// A category with neither a site nor a base label is not written at all,
						// not even as deleted.
						if (sic_libelle != "" && sic_libelle != null)
						{
							xmlOutput.WriteStartElement("category");

							xmlOutput.WriteAttributeString("type", "c" + noCategory.ToString());
							xmlOutput.WriteAttributeString("ref", dr.GetString("c_no"));

							if (dr.GetBoolean("published"))
							{
								xmlOutput.WriteElementString("name", sic_libelle);
								xmlOutput.WriteElementString("meta", dr.GetString("sic_summary"));
								xmlOutput.WriteElementString("description", dr.GetString("sic_description"));

                                if (_Informations.accept_photos > 0)
                                {
                                    xmlOutput.WriteElementString("photos", dr.GetString("photos"));

                                    args.photosManager.Add(dr.GetString("photos"));
                                }
							}
							else
							{
								xmlOutput.WriteAttributeString("deleted", "1");
							}

							xmlOutput.WriteEndElement();
						}
					});

				sync.Commit();
			}
		}

		/// <summary>
		/// Runs one upload cycle. It reloads checkpoints, lets callback write the XML document into
		/// a temporary stream, uploads the photos the document registered, then queues the document
		/// or calls api_run. Checkpoints are saved last, so any failure along the way leaves the
		/// stored checkpoints as they were.
		/// </summary>
		private void Execute(ContexteMetier ctx, string infoStr, ExecuteOnStreamDelegate callback)
		{
			using (ctx.Logs.Do(infoStr))
			{
				var gzipSupported = _PolarisLinkVersion.support_zip;
				var enqueueSupported = false;

				// Reloads checkpoints from the database, so this run starts from the stored state.
				LoadSyncInfos(ctx);

				Stream fStream;

				if (ctx.Logs.DebugMode)
				{
					// In debug mode the document is written to a named temporary file whose name
					// is logged, so it can be inspected afterwards.
					var tmpFileName = ctx.GetTempFilename();
					ctx.Logs.Debug("Fichier transmis à Prestashop : {0}", tmpFileName);

					fStream = File.Open(tmpFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				}
				else
				{
					fStream = TmpStream.CreateWith(_LinkApiMaxUploadSize);
				}

				using (fStream)
				{
					var args = new ExecuteOnStreamArgs();
					args.ctx = ctx;
					args.photosManager = new PhotosManager();

					//on prépare le tout dans le stream
					using (var process = ctx.Logs.Do("Préparation"))
					{
						var xmlOutputSettings = new XmlWriterSettings();
						// UTF-8 without a byte order mark, indented with tabs.
						xmlOutputSettings.Encoding = new UTF8Encoding(false);
						xmlOutputSettings.IndentChars = "\t";
						xmlOutputSettings.Indent = true;
						xmlOutputSettings.CloseOutput = true;

						Stream streamToGen;
						// With gzip support the XML is compressed while it is written. Either way
						// the file stream must stay usable after the writers are disposed, because
						// it is uploaded afterwards.
						if (!gzipSupported)
						{
							streamToGen = new NonClosingStream(fStream);
						}
						else
						{
							streamToGen = new System.IO.Compression.GZipStream(new NonClosingStream(fStream), System.IO.Compression.CompressionMode.Compress);
						}

						// StatsStream wraps the stream before compression, so Written counts XML
						// bytes rather than compressed bytes.
						using (StatsStream statsStream = new StatsStream(streamToGen))
						{
							using (XmlWriter xmlOutput = XmlWriter.Create(statsStream, xmlOutputSettings))
							{
								args.xmlOutput = xmlOutput;

								xmlOutput.WriteStartDocument();

								xmlOutput.WriteStartElement("import");

								// The root carries the licence id, the product version and the
								// reference store code.
								xmlOutput.WriteAttributeString("pl_licence", ctx.IOLicence.LicenceID);
								xmlOutput.WriteAttributeString("pl_version", LoadPack.ProductVersion.ToString());
								xmlOutput.WriteAttributeString("codemag_ref", Configuration.CodeMagasinRef.ToString());

								callback(args);

								xmlOutput.WriteEndElement();

								// </import>
							}

							// When false, nothing is uploaded and api_run is requested instead.
							enqueueSupported = statsStream.Written > 130;
							//130 is the minimum to contains an valid XML with a declaration and closed root element
						}

						fStream.Flush();
					}

                    // Photos registered while preparing are checked and uploaded before the
                    // document is queued, in batches of QueueIterationCount.
                    if (args.photosManager.NbPhotos > 0)
    				{
	                    using (var process = ctx.Logs.Do("Photos"))
	                    {
	                        var photoQueue = new Queue<ulong>(args.photosManager.Photos);

	                        int done = 0;
	                        int todo = args.photosManager.NbPhotos;

	                        while (photoQueue.Count > 0)
	                        {
	                            var noPhotos = new List<ulong>();

	                            while (noPhotos.Count < QueueIterationCount && photoQueue.Count > 0)
	                            {
	                                noPhotos.Add(photoQueue.Dequeue());
	                            }

	                            if (noPhotos.Count > 0)
	                            {
	                                Dictionary<ulong, string> eTags = new Dictionary<ulong, string>();

	                                //on récupère les etag de chaque photo
	                                using (var p = ctx.Logs.Do("Recherche des photos manquantes"))
	                                {
	                                    // The local etag is the photo's md5 and size joined by a
	                                    // dash. Photo ids missing from the photo table are neither
	                                    // counted nor sent.
	                                    ctx.SQLReader(string.Format("SELECT no_photo, CONCAT(md5, '-', size::varchar) FROM photo WHERE no_photo IN ({0})", StringSQL.GenerationIN(noPhotos)), row =>
	                                    {
	                                        eTags.Add(Convert.ToUInt64(row.DataReader.GetString(0)), row.DataReader.GetString(1));
	                                    });

	                                    using (var str = new MemoryStream())
	                                    {
	                                        // The id list is compressed only when the module
	                                        // supports gzip and there are more than 100 ids.
	                                        bool gzip = gzipSupported && noPhotos.Count > 100;

	                                        Stream photoIdsStream;
	                                        if (!gzip)
	                                        {
	                                            photoIdsStream = new NonClosingStream(str);
	                                        }
	                                        else
	                                        {
	                                            photoIdsStream = new System.IO.Compression.GZipStream(new NonClosingStream(str), System.IO.Compression.CompressionMode.Compress);
	                                        }

	                                        using (var w = new StreamWriter(photoIdsStream))
	                                        {
	                                            w.Write(string.Join(",", noPhotos));
	                                        }

	                                        //on les envoi vers l'api qui fournit les eTags actuels : Array([id_polaris] => Array([etag] => String, etag_final => string);
	                                        var apiResult = SendToAPI(ctx, "api_photoInfo", str, gzip ? "application/gzip" : "text/plain");

	                                        foreach (var photoInfo in SerializableJSON<LinkApiPhotosResponse[]>.LoadFromJSON(apiResult))
	                                        {
	                                            // Photos whose server etag equals the local one are
	                                            // counted as done and dropped; whatever remains in
	                                            // eTags is uploaded.
	                                            if (eTags.ContainsKey(photoInfo.id_polaris) && eTags[photoInfo.id_polaris] == photoInfo.etag)
	                                            {
	                                                done++;
	                                                eTags.Remove(photoInfo.id_polaris);
	                                            }
	                                        }
	                                    }
	                                }

	                                using (var p = ctx.Logs.Do("Envoi des photos"))
	                                {
	                                    foreach (var kv in eTags)
	                                    {
	                                        done++;
	                                        ctx.Logs.DoStep("chargement {0}/{1} ({2}%)", done, todo, (todo > 0 ? done * 100 / todo : 0));

	                                        //on envoi les photos qui ont un etag différent ou inexistant dans la configuration du réplicateur
	                                        var photo = MetierSequencePhoto.GetPhotoStream(ctx, kv.Key, PhotoSize.AutoDetect);

	                                        //on n'envoi la photo de l'article que si la photo existe bien évidement 
	                                        if (photo != null)
	                                        {
	                                            // A photo without a stream is skipped but still
	                                            // counted in the progress.
	                                            ctx.Logs.DoStep("envoi {0}/{1} ({2}%)", done, todo, (todo > 0 ? done * 100 / todo : 0));
	                                            using (photo)
	                                            {
	                                                // The etag is sent with the photo, so a later
	                                                // api_photoInfo can report it back and the photo is
	                                                // not sent again.
	                                                SendToAPI(ctx, string.Format("api_storePhoto&id={0}&etag={1}", kv.Key, kv.Value), photo);
	                                            }
	                                        }
	                                    }
	                                }
	                            }
	                        }
	                    }
	                }

					using (var process = ctx.Logs.Do("Envoi des données au serveur"))
					{
						if (enqueueSupported)
						{
							// The job goes up in one PUT or in parts. The answer must parse as an
							// enqueue result; otherwise its raw text is put in the exception.
							var r = SendPartsToApi(ctx, "api_enqueueJob", fStream, gzipSupported ? "application/gzip" : "application/xml");

							try
							{
								SerializableJSON<LinkAPIEnqueueResult>.LoadFromJSON(r);
							}
							catch
							{
								throw new Exception("Le serveur a retourné une erreur non reconnue : " + r);
							}
						}
						else
						{
							SendToAPI(ctx, "api_run", null);
						}

						// Checkpoints moved forward by the Prepare* methods are saved only here,
						// after the upload succeeded.
						SaveSyncInfos(ctx);
					}
				}
			}
		}

		/// <summary>
		/// State shared by the Prepare* methods of one run. It holds the context, the XML writer,
		/// the photo ids to upload, the classification tree built on first need, and the variants
		/// whose stock is already written.
		/// </summary>
		class ExecuteOnStreamArgs
		{
			public ContexteMetier ctx;
			public XmlWriter xmlOutput;
			public PhotosManager photosManager;
			public ClassificationManager classificationManager;
			public HashSet<long> StockDone = new HashSet<long>();
		}

		delegate void ExecuteOnStreamDelegate(ExecuteOnStreamArgs args);

		/// <summary>
		/// Returns a SELECT DISTINCT of sqlFieldSelect over every article that may be shown on the
		/// site. The article, variant, model, size, collection, season, classification, the four
		/// levels and the four categories must all be out of quarantine. The variant must be
		/// published for this site, the size label must not be empty or a dot, and the article must
		/// belong to the reference store with a positive price. Because these tests sit in the
		/// WHERE clause, an article missing any of the joined rows is not included.
		/// </summary>
		string GetSQLPublishedProducts(string sqlFieldSelect = "critmod.no_critmod", string sqlWhere = null, string leftJoinAdd = null)
        {
            string rq = string.Format(@"SELECT DISTINCT {0} 
                    FROM article 
                    LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod)
                    LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                    LEFT JOIN si_critmod ON (si_critmod.no_critmod = critmod.no_critmod AND si_critmod.no_si_site = {1})
                    LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille)
                    LEFT JOIN classification ON (classification.no_classification = modele.no_classification)                    
                    LEFT JOIN categorie1 ON (categorie1.no_categorie1 = modele.no_categorie1)
                    LEFT JOIN categorie2 ON (categorie2.no_categorie2 = modele.no_categorie2)
                    LEFT JOIN categorie3 ON (categorie3.no_categorie3 = modele.no_categorie3)
                    LEFT JOIN categorie4 ON (categorie4.no_categorie4 = modele.no_categorie4)
                    LEFT JOIN collection ON (collection.no_collection = critmod.no_collection)
                    LEFT JOIN saison ON (saison.no_saison = critmod.no_saison)
                    LEFT JOIN niveau1 ON (niveau1.no_niveau1 = critmod.no_niveau1)
                    LEFT JOIN niveau2 ON (niveau2.no_niveau2 = critmod.no_niveau2)
                    LEFT JOIN niveau3 ON (niveau3.no_niveau3 = critmod.no_niveau3)
                    LEFT JOIN niveau4 ON (niveau4.no_niveau4 = critmod.no_niveau4)
                    {3}
                    WHERE
                        article.quarantaine = 0 AND critmod.quarantaine = 0 AND modele.quarantaine = 0 AND si_critmod.published > 0 AND
                        libtaille.quarantaine = 0 AND libtaille.libelle <> '.' AND libtaille.libelle <> '' AND
                        article.no_magasin = {2} AND article.pva > 0 AND collection.quarantaine = 0 AND saison.quarantaine = 0 AND 
                        classification.quarantaine = 0 AND
                        niveau1.quarantaine = 0 AND niveau2.quarantaine = 0 AND niveau3.quarantaine = 0 AND niveau4.quarantaine = 0 AND
                        categorie1.quarantaine = 0 AND categorie2.quarantaine = 0 AND categorie3.quarantaine = 0 AND categorie4.quarantaine = 0                        
                    ", sqlFieldSelect, Configuration.NoSite, Configuration.NoMagasinRef, leftJoinAdd);

            // sqlWhere, when given, is added as an extra condition joined with AND.
            if (sqlWhere != null)
            {
                rq += " AND (" + sqlWhere + ")";
            }

            return rq;
        }

		/// <summary>
		/// Moves the selected checkpoints back to the default start and saves them, so the next
		/// Sync resends those elements in full. Warehouses are reset by both the stock and the
		/// catalog flags.
		/// </summary>
		public void ResyncAll(ContexteMetier ctx, bool resyncCatalog = true, bool resyncStock = true, bool resyncClient = true)
		{
			LoadSyncInfos(ctx);

			//on va forcer la synchronisation de tout

			if (resyncStock)
			{
				//on resynchronise aussi les entrepôts pour un moyen sûr de retrouver le même no_article dans prestashop
				GetSyncInfo("warehouses").Reset();

				GetSyncInfo("stocks").Reset();
				GetSyncInfo("promos").Reset();
			}

			if (resyncCatalog)
			{
                GetSyncInfo("warehouses").Reset();
                GetSyncInfo("marques").Reset();
				GetSyncInfo("saisons").Reset();
				GetSyncInfo("collections").Reset();
				GetSyncInfo("categorie1").Reset();
				GetSyncInfo("categorie2").Reset();
				GetSyncInfo("categorie3").Reset();
				GetSyncInfo("categorie4").Reset();
                GetSyncInfo("rfs").Reset();
                
                GetSyncInfo("produits").Reset();
			}

			if (resyncClient)
			{
				GetSyncInfo("bons").Reset();

				GetSyncInfo("clients").Reset();
				GetSyncInfo("adresses").Reset();
			}

			SaveSyncInfos(ctx);
		}

		/// <summary>
		/// Runs a full synchronisation. It first honours a resync request from the site and the
		/// caller's resyncAll flag, then imports changes, and finally builds and uploads one
		/// document with the selected sections.
		/// </summary>
		public void Sync(ContexteMetier ctx, bool resyncAll = false, bool syncCatalog = true, bool syncStock = true, bool syncClient = true, bool importChange = true)
		{
			// A resync request from the site, read once at construction from api_info, resets
			// every checkpoint and is acknowledged with resync_ok=1.
			if (_Informations.resync > 0)
			{
				using (var process = ctx.Logs.DoAndLog("Demande de synchronisation totale provenant du site"))
				{
					ResyncAll(ctx);
					this.SendToAPI(ctx, "api_info&resync_ok=1");
				}
			}

			if (resyncAll)
			{
				using (var s = ctx.Logs.Do("Marquage de la synchronisation totale"))
				{
					ResyncAll(ctx, syncCatalog, syncStock, syncClient);
				}
			}

			if (importChange | syncStock)
			{
				// Reloads checkpoints first, because ImportChanges needs them loaded.
				LoadSyncInfos(ctx);

				// Import
				ImportChanges(ctx);
			}

			// All selected sections go into one document. With catalog and stock both on, the
			// stock pass skips variants already written by the catalog pass.
			Execute(ctx, "Synchronisation", (args) =>
			{
				if (syncCatalog)
				{
					PrepareCatalog(args);
				}

				if (syncStock)
				{
					PrepareStock(args);
					PreparePromos(args);
				}

				if (syncClient)
				{
					PrepareClient(args);
					PrepareBons(args);
				}
			});
		}

		/// <summary>
		/// Writes the stock stores (NosMagasinStock) changed since the warehouses checkpoint, with
		/// their address and phones. Stores are never marked deleted here.
		/// </summary>
		void PrepareWarehouse(ExecuteOnStreamArgs args)
		{
			using (args.ctx.Logs.Do("Préparation des informations des entrepôts"))
			{
				var sync = new Syncer(args.ctx, GetSyncInfo("warehouses"), "m");

				var xmlOutput = args.xmlOutput;

				args.ctx.SQLReader(string.Format(@"SELECT m.code_magasin AS m_code, m.nom AS m_nom,
                                m.adresse1 AS address1, m.adresse2 AS address2, m.code_postal AS postcode, m.ville AS city, p.pays AS country, 
                                m.tel1 AS phone, m.tel2 AS phone_mobile
                            FROM magasin AS m                                
                                LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)
                            WHERE
                                {0} AND m.no_magasin IN ({1}) 
                            ORDER BY m.code_magasin", sync.GetSQLWhere(), StringSQL.GenerationIN(Configuration.NosMagasinStock)), row =>
					{
						var dr = row.DataReader;

						xmlOutput.WriteStartElement("warehouse");
						xmlOutput.WriteAttributeString("code", dr.GetString("m_code"));

						xmlOutput.WriteElementString("name", dr.GetString("m_nom"));
						xmlOutput.WriteElementString("address1", dr.GetString("address1"));
						xmlOutput.WriteElementString("address2", dr.GetString("address2"));
						xmlOutput.WriteElementString("postcode", dr.GetString("postcode"));
						xmlOutput.WriteElementString("city", dr.GetString("city"));
						xmlOutput.WriteElementString("country", dr.GetString("country"));
						xmlOutput.WriteElementString("phone", dr.GetString("phone"));
						xmlOutput.WriteElementString("phone_mobile", dr.GetString("phone_mobile"));

						xmlOutput.WriteEndElement();
					});

				sync.Commit();
			}
		}

		/// <summary>
		/// Writes stock elements per variant and size across the stock stores, always after a
		/// warehouse section. Without a critmods list, it takes every variant with an article
		/// changed since the stocks checkpoint, and only that form moves the checkpoint.
		/// </summary>
		void PrepareStock(ExecuteOnStreamArgs args, IEnumerable<long> critmods = null)
		{
			PrepareWarehouse(args);

			using (args.ctx.Logs.Do("Préparation des informations de stock"))
			{
				var xmlOutput = args.xmlOutput;

				Syncer sync = null;

				var critmodsList = new HashSet<long>();

				if (critmods == null)
				{
					// A Syncer on article gives article.t_lastmodif as the change column.
					sync = new Syncer(args.ctx, GetSyncInfo("stocks"), "article");
				}
				else
				{
					sync = null;
				}

				if (sync != null)
				{
					//on va chercher tout les articles à traiter
					foreach (var noCritmod in args.ctx.SqlQueryListInt64(string.Format(@"SELECT no_critmod FROM article WHERE {0}", sync.GetSQLWhere())))
					{
						critmodsList.Add(noCritmod);
					}
				}
				else
				{
					foreach (var noCritmod in critmods)
					{
						critmodsList.Add(noCritmod);
					}
				}

				var stockQueue = new Queue<long>(critmodsList);

				LoadTauxTVA(args.ctx);

				int done = 0;
				int todo = stockQueue.Count;

				while (stockQueue.Count > 0)
				{
					args.ctx.Logs.DoStep("{0}/{1} ({2}%)", done, todo, done * 100 / todo);

					var noCritmodList = new List<long>();

					while (noCritmodList.Count < QueueIterationCount && stockQueue.Count > 0)
					{
						long s = stockQueue.Dequeue();

						// Variants already written in this run are left out of the batch and of
						// the done count.
						if (args.StockDone.Contains(s))
						{
							continue;
						}

						noCritmodList.Add(s);
					}

					if (noCritmodList.Count > 0)
					{
						InfoStock currentStock = null;

						// stocks par article
						args.ctx.SQLReader(string.Format(@"SELECT 
                                article.no_critmod, 
                                article.no_libtaille,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = article.no_critmod AND icc.no_libtaille = article.no_libtaille AND ic.type = 0) AS ref,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = article.no_critmod AND icc.no_libtaille = article.no_libtaille AND ic.type = 1) AS ean13,
                                m.code_magasin, 
                                article.stock - article.qrev AS qte,
                                article.pva, article.pa, mo.no_groupe_taxe AS mo_taxes,
                                sic.flags AS flags
                            FROM article AS article
                                LEFT JOIN magasin AS m ON (m.no_magasin = article.no_magasin)
                                LEFT JOIN libtaille AS lt ON (lt.no_libtaille = article.no_libtaille)
                                LEFT JOIN critmod AS c ON (c.no_critmod = article.no_critmod)
                                LEFT JOIN si_critmod AS sic ON (sic.no_critmod = c.no_critmod AND sic.no_si_site = {2})
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                            WHERE 
                                article.no_magasin IN ({1}) AND
                                article.quarantaine = 0 AND m.quarantaine = 0 AND lt.quarantaine = 0 AND lt.libelle <> '.' AND lt.libelle <> '' AND 
                                article.no_critmod IN ({0})
                            ORDER BY article.no_critmod, article.no_libtaille, article.no_magasin", StringSQL.GenerationIN(noCritmodList), StringSQL.GenerationIN(Configuration.NosMagasinStock), Configuration.NoSite), row =>
							{
								var dr = row.DataReader;

								if (currentStock == null || currentStock.NoCritmod != dr.GetString("no_critmod") || currentStock.NoLibTaille != dr.GetString("no_libtaille"))
								{
									if (currentStock != null)
									{
										currentStock.Render(this, xmlOutput);
									}

									currentStock = new InfoStock(dr);
								}

								currentStock.Add(this, dr);
							});

						if (currentStock != null)
						{
							currentStock.Render(this, xmlOutput);
						}

						done += noCritmodList.Count;
					}
				}

				//on indique quels critmods ont été activés
				foreach (var k in critmodsList)
				{
					args.StockDone.Add(k);
				}

				if (done > 0)
				{
					args.ctx.Logs.Info("Stocks de {0} déclinaisons préparés", done);
				}

				if (sync != null)
				{
					sync.Commit();
				}
			}
		}

        /// <summary>
        /// Writes one productdiscountplan per product key for the given models or, when none are
        /// given, for every model with a promotion price changed since the promos checkpoint
        /// (through the price, store or header rows). Only that checkpoint-driven form moves the
        /// checkpoint.
        /// </summary>
        private void PreparePromos(ExecuteOnStreamArgs args, IEnumerable<string> modeles = null)
        {
            using (args.ctx.Logs.Do("Préparation des informations de promotions"))
            {
                var xmlOutput = args.xmlOutput;

                Queue<string> modelesQueue = null;
                Syncer sync = null;

                if (modeles == null)
                {
                    var tmpMod = new HashSet<string>();
                    sync = new Syncer(args.ctx, GetSyncInfo("promos"), "sp", "sm", "se");

                    foreach (var noModele in args.ctx.SqlQueryListString(string.Format(@"SELECT DISTINCT c.no_modele
                            FROM soldeprix AS sp
                                LEFT JOIN article AS a ON (a.no_article = sp.no_article)
                                LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                                LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
                                LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)                            
                            WHERE {0}", sync.GetSQLWhere())))
                    {
                        tmpMod.Add(noModele);
                    }

                    modelesQueue = new Queue<string>(tmpMod);
                }
                else
                {
                    modelesQueue = new Queue<string>(new HashSet<string>(modeles));
                }

                // Same product key as in PrepareCatalog, built on the variant alias c.
                string expressionSQLModeleDef = "c.no_modele";

                if (Configuration._SpecificConfig._ModeleDefinition != null && Configuration._SpecificConfig._ModeleDefinition.Length > 0)
                {
                    expressionSQLModeleDef = "CONCAT(" + expressionSQLModeleDef + "::VARCHAR";
                    foreach (var def in Configuration._SpecificConfig._ModeleDefinition)
                    {
                        expressionSQLModeleDef += ", '-', c.no_niveau" + def.ToString() + "::VARCHAR";
                    }
                    expressionSQLModeleDef += ")";
                }

                int done = 0;
                int todo = modelesQueue.Count;

                while (modelesQueue.Count > 0)
                {
                    args.ctx.Logs.DoStep("{0}/{1} ({2}%)", done, todo, done * 100 / todo);

                    var noModelesList = new List<string>();

                    while (noModelesList.Count < QueueIterationCount && modelesQueue.Count > 0)
                    {
                        noModelesList.Add(modelesQueue.Dequeue());
                    }

                    if (noModelesList.Count > 0)
                    {
                        var discounts = new Dictionary<string, InfoPromoProduct>();

                        // Every published article of the batch first gets a plan keyed by product
                        // key, so a product with no running promotion still produces an empty
                        // plan. Each row replaces the entry, so at this stage the plan holds only
                        // the last article's codes.
                        args.ctx.SQLReader(string.Format(@"SELECT {3} AS no,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 0) AS ref,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON (ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 1) AS ean13
                            FROM article AS art
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                            WHERE                                 
                                c.no_modele IN ({0}) AND art.no_article IN ({2})
                            ORDER BY art.no_critmod, art.no_article", StringSQL.GenerationIN(noModelesList), Configuration.NoMagasinRef, GetSQLPublishedProducts("article.no_article"), expressionSQLModeleDef), row =>
                            {
                                IDataReader data = row.DataReader;

                                string no = data.GetString("no");

                                discounts[no] = new InfoPromoProduct(args.ctx, this, data);
                            });

                        // Promotions for the internet, without a code and not in quarantine, at
                        // the reference store, then add their codes and one InfoPromo per markdown
                        // step to the plan of their product key.
                        args.ctx.SQLReader(string.Format(@"SELECT {3} AS no,
                                sm.no_soldemagasin, 
                                art.no_critmod,
                                c.no_modele,
                                sp.no_article, 
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 0) AS ref,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON (ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 1) AS ean13,
                                mo.no_groupe_taxe AS mo_taxes,
                                sm.date1, sm.date2, sm.date3, sm.date4, sm.date5, sm.date6, sm.date_fin AS date7, 
                                art.pva, sp.p1, sp.p2, sp.p3, sp.p4, sp.p5, sp.p6, sp.pvs1 AS pvs1, sp.pvs2 AS pvs2, sp.pvs3 AS pvs3, sp.pvs4 AS pvs4, sp.pvs5 AS pvs5, sp.pvs6 AS pvs6,
                                
                                se.promotion, se.ndemarque,
                                se.libelle
                            FROM soldeprix AS sp
                                LEFT JOIN article AS art ON (art.no_article = sp.no_article)
                                LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
                                LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)                             
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                            WHERE 
                                (se.internet AND se.code = '' AND se.quarantaine = 0 AND sm.quarantaine = 0 AND sp.quarantaine = 0) AND 
                                c.no_modele IN ({0}) AND sm.no_magasin = {1} AND sp.no_article IN ({2})
                            ORDER BY sm.no_soldemagasin, art.no_critmod, sp.no_article", StringSQL.GenerationIN(noModelesList), Configuration.NoMagasinRef, GetSQLPublishedProducts("article.no_article"), expressionSQLModeleDef), row =>
                            {
                                IDataReader data = row.DataReader;

                                string no = data.GetString("no");

                                if (!discounts.ContainsKey(no))
                                {
                                    discounts.Add(no, new InfoPromoProduct(args.ctx, this, data));
                                }

                                discounts[no].Add(args.ctx, this, data);
                            });

                        foreach (var v in discounts.Values)
                        {
                            v.Render(xmlOutput);
                        }

                        done += noModelesList.Count;
                    }
                }

                if (done > 0)
                {
                    args.ctx.Logs.Info("{0} prix promotionnels préparés", done);
                }

                if (sync != null)
                {
                    sync.Commit();
                }
            }
        }

		#region Construction Massive des Articles
		/// <summary>
		/// One of the four levels of a variant, written as an element lvl1 to lvl4 with an optional
		/// colour, followed by a g_ element for the generic name when one exists. Nothing is
		/// written when there is no label.
		/// </summary>
		class InfoNiveau
		{
			public string Elt;
			public string No;
			public string Libelle;
			public string GenericName;
			public string Couleur;

			public InfoNiveau(string elt, string no, string libelle, string generic_name, string color)
			{
				Elt = elt;
				No = no;
				Libelle = libelle;
				GenericName = generic_name;
				Couleur = color;
			}

			public void Render(XmlWriter xmlOutput)
			{
				if (Libelle == null || Libelle == "")
				{
					return;
				}

				xmlOutput.WriteStartElement(Elt);

				if (Couleur != null && Couleur != "")
				{
					xmlOutput.WriteAttributeString("color", Couleur);
				}

				xmlOutput.WriteString(Libelle);

				xmlOutput.WriteEndElement();

				if (GenericName != "" && GenericName != null)
				{
                    xmlOutput.WriteStartElement("g_" + Elt);

					if (Couleur != null && Couleur != "")
					{
						xmlOutput.WriteAttributeString("color", Couleur);
					}

					xmlOutput.WriteString(GenericName);

					xmlOutput.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Base for rendered items identified by No, so that IsAlreadyInList can test any of them.
		/// </summary>
		abstract class InfoNoRenderer
		{
			public string No;

			public abstract void Render(XmlWriter xmlOutput);
		}

		/// <summary>
		/// A category-like reference (category, collection, season or classification) that may
		/// point to its parent.
		/// </summary>
		class InfoCategory : InfoNoRenderer
		{
			public InfoCategory Parent;
			public string Elt;
			public string Libelle;
			public bool Published = false;

			public InfoCategory(string elt, string no, string libelle, InfoCategory parent = null)
			{
				Elt = elt;
				No = no;
				Libelle = libelle;
				Parent = parent;
			}

			/// <summary>
			/// Marks this category and every ancestor up to the root.
			/// </summary>
			public void SetPublished()
			{
				Published = true;

				if (Parent != null)
				{
					Parent.SetPublished();
				}
			}

			/// <summary>
			/// The parent is written inside the child element, so each category carries its whole
			/// ancestor chain. A category without a label writes nothing, including its parents.
			/// </summary>
			public override void Render(XmlWriter xmlOutput)
			{
				if (Libelle == null || Libelle == "")
				{
					return;
				}

				xmlOutput.WriteStartElement("category");
				xmlOutput.WriteAttributeString("type", Elt);
				xmlOutput.WriteAttributeString("ref", No);

				if (Parent != null)
				{
					Parent.Render(xmlOutput);
				}

				xmlOutput.WriteElementString("name", Libelle);
				xmlOutput.WriteEndElement();
			}
		}

		/// <summary>
		/// A reference with an optional parent, used for brands and for theme tags inside their
		/// group.
		/// </summary>
		class InfoRefLib : InfoNoRenderer
		{
			public InfoRefLib Parent;
			public string Elt;
			public string Libelle;
			public bool DisplayNameTag;
			public bool Deleted = false;

			public InfoRefLib(string elt, string no, string libelle, InfoRefLib parent = null, bool displayNameTag = false)
			{
				Elt = elt;
				No = no;
				Libelle = libelle;
				Parent = parent;
				DisplayNameTag = displayNameTag;
			}

			/// <summary>
			/// A deleted item keeps its ref and deleted attribute but loses its name. With a
			/// parent, the parent goes inside and the name is an element. Without one,
			/// DisplayNameTag chooses between a name element and plain text.
			/// </summary>
			public override void Render(XmlWriter xmlOutput)
			{
				if (Libelle == null || Libelle == "")
				{
					return;
				}

				xmlOutput.WriteStartElement(Elt);
				xmlOutput.WriteAttributeString("ref", No);

				if (Deleted)
				{
					xmlOutput.WriteAttributeString("deleted", "1");
				}

				if (Parent != null)
				{
					Parent.Render(xmlOutput);

					if (!Deleted)
					{
						xmlOutput.WriteElementString("name", Libelle);
					}
				}
				else
				{
					if (!Deleted)
					{
						if (DisplayNameTag)
						{
							xmlOutput.WriteElementString("name", Libelle);
						}
						else
						{
							xmlOutput.WriteString(Libelle);
						}
					}
				}

				xmlOutput.WriteEndElement();
			}
		}

		/// <summary>
		/// Linear scan by No; a null list counts as not containing it.
		/// </summary>
		static bool IsAlreadyInList(IEnumerable<InfoNoRenderer> list, string no)
		{
			if (list != null)
			{
				foreach (var irl in list)
				{
					if (irl.No == no)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// One variant-size article of a product, built from a catalog row.
		/// </summary>
		class InfoDeclinaison
		{
			public InfoNiveau[] Niveaux = new InfoNiveau[4];
			public string Reference;
			public string Ean;
			public string Taille;
			public int TailleOrdre;
			public decimal PA;
			public decimal PVA;
			public string PhotosList;

			public bool Published;

			/// <summary>
			/// Unpublished rows keep only the reference and EAN, which are enough for the deleted
			/// marker. For published rows, the level labels prefer the site label, PA is read only
			/// with SendPAHT, and the price excluding tax is read unless DontManagePrice is set.
			/// </summary>
			public InfoDeclinaison(LinkApi lnkApi, IDataReader data, PhotosManager photoManager)
			{
				this.Published = data.GetBoolean("published");

				this.Reference = data.GetString("ref");
				this.Ean = data.GetString("ean13");

				if (Published)
				{
					this.Taille = data.GetString("lt_libelle").ToUpper();
					this.TailleOrdre = data.GetInt32("lt_ordre");

					for (int i = 1; i <= 4; i++)
					{
						string p = "niv" + i.ToString() + "_";
						Niveaux[i - 1] = new InfoNiveau("lvl" + i.ToString(),
							data.GetString(p + "no_niveau" + i.ToString()),
							FormatString.UcFirst(data.GetFirstNonEmpty("si" + p + "libelle", p + "libelle")),
							FormatString.UcFirst(data.GetString("si" + p + "generic_name")),
                            data.GetString("si" + p + "code_couleur"));

					}

					if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.SendPAHT) > 0)
					{
						this.PA = data.GetDecimal("art_paht");
					}

					if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0)
					{
						// Price excluding tax: a price of 12.00 with a 0.20 rate gives 10.00.
						this.PVA = data.GetDecimal("art_pva") / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));
					}

                    // Photo ids are kept and registered for upload only when the module accepts
                    // photos.
                    if (lnkApi._Informations.accept_photos > 0)
                    {
                        PhotosList = data.GetString("photos");

                        photoManager.Add(PhotosList);
                    }
				}
			}

			/// <summary>
			/// Prices are written with five decimals in invariant culture, and only when above
			/// zero.
			/// </summary>
			public void Render(XmlWriter xmlOutput)
			{
				xmlOutput.WriteStartElement("article");

				xmlOutput.WriteAttributeString("sku", Reference);

				if (Ean != null && Ean != "")
				{
					xmlOutput.WriteAttributeString("ean", Ean);
				}

				if (Published)
				{
					foreach (var niv in Niveaux)
					{
						if (niv.No != "16384")
						{
							niv.Render(xmlOutput);
						}
					}

					xmlOutput.WriteStartElement("size");
					xmlOutput.WriteAttributeString("position", TailleOrdre.ToString());
					xmlOutput.WriteString(Taille);
					xmlOutput.WriteEndElement();

					if (PA > 0)
					{
						xmlOutput.WriteElementString("wp", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}", PA));
					}

					if (PVA > 0)
					{
						xmlOutput.WriteElementString("sp", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}", PVA));
					}

                    xmlOutput.WriteElementString("photos", PhotosList);
				}
				else
				{
					xmlOutput.WriteAttributeString("deleted", "1");
				}

				xmlOutput.WriteEndElement();
			}
		}

		/// <summary>
		/// One product, gathered from consecutive catalog rows with the same key. The first row
		/// fills the constructor, every row adds a variant through Add, and Render writes the
		/// product with all its articles.
		/// </summary>
		class InfoModele
		{
			public List<InfoCategory> Categories = new List<InfoCategory>();
			public List<InfoCategory> Collections = new List<InfoCategory>();
			public List<InfoCategory> Saisons = new List<InfoCategory>();
			public List<InfoRefLib> Themes = new List<InfoRefLib>();
			public List<InfoDeclinaison> Declinaisons = new List<InfoDeclinaison>();

			private LinkApi LnkApi;
			private PhotosManager PhotoManager;

			public string No;
			public string NoModele;
            public TypeModeles TypeModele;
			public string CodeModele;
			public string Libelle;
			public InfoRefLib Marque;
			public int[] Volume;
			public int Poids;
			public string NoGroupeTaxes;
			public string CodePaysTaxes;
			public decimal TauxTaxe;
			public decimal Ecotaxe;
			public string MetaDescription;
			public string Description;
			public string GrilleTaille;

			/// <summary>
			/// Fills the product from its first row. The name prefers the site label, then the base
			/// label, then the model code. Categories c1 to c4 and the classification chain are
			/// attached, and themes are parsed from their aggregated text.
			/// </summary>
			internal InfoModele(LinkApi lnkApi, IDataReader data, PhotosManager photoManager, ClassificationManager classificationManager)
			{
				this.LnkApi = lnkApi;
				this.PhotoManager = photoManager;

				this.No = data.GetString("no");
				this.NoModele = data.GetString("mo_no_modele");
				this.CodeModele = data.GetString("mo_code_modele");
				this.Libelle = data.GetFirstNonEmpty("simo_libelle", "mo_libelle", "mo_code_modele");

				this.GrilleTaille = data.GetString("grtaille_libelle");

				// les niveaux qui définissent le modèle complètent sa référence (et son nom si demandé)
				if (lnkApi.Configuration._SpecificConfig._ModeleDefinition != null && lnkApi.Configuration._SpecificConfig._ModeleDefinition.Length > 0)
				{
					// Each defining level with a label extends the reference with a dash. Example:
					// code ABC with level label Red gives ABC - Red, and with
					// ConcatenateLevelsInName the name also gets a space and Red.
					foreach (var def in lnkApi.Configuration._SpecificConfig._ModeleDefinition)
					{
						var niveau = data.GetFirstNonEmpty("siniv" + def.ToString() + "_libelle", "niv" + def.ToString() + "_libelle");

						if (niveau != null && niveau.Trim() != "")
						{
							CodeModele += " - " + niveau.Trim();
						}
					}

					if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.ConcatenateLevelsInName) == PrestaShopSyncOptions.ConcatenateLevelsInName)
					{
						foreach (var def in lnkApi.Configuration._SpecificConfig._ModeleDefinition)
						{
							var niveau = data.GetFirstNonEmpty("siniv" + def.ToString() + "_libelle", "niv" + def.ToString() + "_libelle");

							if (niveau != null && niveau.Trim() != "")
							{
								Libelle += " " + niveau.Trim();
							}
						}
					}
				}

				// The brand name prefers the site label over the base name.
				this.Marque = new InfoRefLib("manufacturer", data.GetString("ma_no_marque"), data.GetFirstNonEmpty("sima_libelle", "ma_nom"));

				this.Categories.Add(new InfoCategory("c1", data.GetString("cat1_no_categorie1"), data.GetFirstNonEmpty("sicat1_libelle", "cat1_libelle")));
				this.Categories.Add(new InfoCategory("c2", data.GetString("cat2_no_categorie2"), data.GetFirstNonEmpty("sicat2_libelle", "cat2_libelle")));
				this.Categories.Add(new InfoCategory("c3", data.GetString("cat3_no_categorie3"), data.GetFirstNonEmpty("sicat3_libelle", "cat3_libelle")));
				this.Categories.Add(new InfoCategory("c4", data.GetString("cat4_no_categorie4"), data.GetFirstNonEmpty("sicat4_libelle", "cat4_libelle")));

                // The classification comes from the shared manager together with its ancestors; it
                // is left out when the manager does not know it.
                var cats = classificationManager.GetInfoCategory(data.GetString("mo_no_classification"));
                if (cats != null)
                {
                    this.Categories.Add(cats);
                }

                var themes = data.GetString("themes");
                if (themes != null)
                {
                    foreach (var s in themes.Split('¤'))
                    {
                        // Each theme entry holds seven fields: theme number, theme quarantine,
                        // theme label, site label, group number, group quarantine and group label.
                        // Entries with another field count are ignored. A group whose quarantine
                        // field is not 0 is written as deleted.
                        var strs = s.Split(';');

                        if (strs.Length == 7)
                        {
                            var themeGroup = new InfoRefLib("grouptag", strs[4], strs[6], null, true);
                            themeGroup.Deleted = strs[5] != "0";

                            var theme = new InfoRefLib("tag", strs[0], FormatString.PremiereChaineNonVide(strs[3], strs[2]), themeGroup, true);

                            this.Themes.Add(theme);
                        }
                    }
                }

                // The volume column is read as an integer array; any other value leaves no
                // dimensions.
                this.Volume = data.GetValue("mo_volume") as int[];

				if (data.GetValue("mo_poids") != null)
				{
					this.Poids = data.GetInt32("mo_poids");
				}

                this.CodePaysTaxes = lnkApi.Configuration.PaysMagRefISOCode;
                string notaxes = data.GetString("mo_taxes");
                // The group number is mapped to the shop's tax rule. The rate is sent as a
                // percentage, so 0.20 becomes 20.00.
                this.NoGroupeTaxes = lnkApi.Configuration._SpecificConfig.GetGroupeTaxeOnPrestaShop(Convert.ToInt64(notaxes), false);
				this.TauxTaxe = lnkApi.GetTauxTVA(notaxes) * 100;

                this.Ecotaxe = data.GetDecimal("mo_ecotaxeht");

                this.MetaDescription = data.GetString("simo_summary");
                this.Description = data.GetString("simo_description");
                this.TypeModele = (TypeModeles)data.GetInt32("mo_flag");
            }

			/// <summary>
			/// Collections and seasons are kept once per product, since several variants share
			/// them; every row adds one variant.
			/// </summary>
			public void Add(IDataReader data)
			{
				//cats

				if (!IsAlreadyInList(Collections, data.GetString("col_no_collection")))
				{
					this.Collections.Add(new InfoCategory("collection", data.GetString("col_no_collection"), data.GetFirstNonEmpty("col_libelle")));
				}

				if (!IsAlreadyInList(Saisons, data.GetString("saison_no_saison")))
				{
					this.Saisons.Add(new InfoCategory("season", data.GetString("saison_no_saison"), data.GetFirstNonEmpty("saison_libelle")));
				}

				Declinaisons.Add(new InfoDeclinaison(LnkApi, data, PhotoManager));
			}

			/// <summary>
			/// A product is published when any of its variants is. Otherwise only the product
			/// element and its articles (all marked deleted) are written, with no group or
			/// description.
			/// </summary>
			public void Render(XmlWriter xmlOutput)
			{
				bool published = false;

				foreach (var d in Declinaisons)
				{
					published |= d.Published;
				}

				xmlOutput.WriteStartElement("product");

				if (published)
				{
					xmlOutput.WriteAttributeString("group", NoModele);

					xmlOutput.WriteElementString("reference", CodeModele.ToUpper());
					xmlOutput.WriteElementString("name", Libelle);

                    if ((TypeModele & TypeModeles.Service) > 0)
                    {
                        xmlOutput.WriteElementString("type", "service");
                    }

					if (GrilleTaille != null)
					{
						xmlOutput.WriteElementString("sizegrid", GrilleTaille);
					}

					Marque.Render(xmlOutput);

					foreach (var cat in Categories)
					{
						cat.Render(xmlOutput);
					}

					foreach (var sais in Saisons)
					{
						sais.Render(xmlOutput);
					}

					foreach (var coll in Collections)
					{
						coll.Render(xmlOutput);
					}

					foreach (var theme in Themes)
					{
						theme.Render(xmlOutput);
					}

					if (Volume != null)
					{
						// Dimensions are divided by 10 and written only when at least one is
						// non-zero. Index 1 gives width, 2 height and 0 depth, so 250 becomes
						// 25.00.
						if (Volume[0] != 0 || Volume[1] != 0 || Volume[2] != 0)
						{
							xmlOutput.WriteElementString("width", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", ((decimal)Volume[1]) / 10));
							xmlOutput.WriteElementString("height", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", ((decimal)Volume[2]) / 10));
							xmlOutput.WriteElementString("depth", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", ((decimal)Volume[0]) / 10));
						}
					}

                    if (Poids != 0)
                    {
                        // Weight is divided by 1000, so 1500 becomes 1.50.
                        xmlOutput.WriteElementString("weight", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", ((decimal)Poids) / 1000));
                    }

					// The vat element carries the reference country code, the shop's tax rule when
					// known, and the rate as a percentage.
					xmlOutput.WriteStartElement("vat");
					xmlOutput.WriteAttributeString("country", CodePaysTaxes);
					if (NoGroupeTaxes != "" && NoGroupeTaxes != null)
					{
						xmlOutput.WriteAttributeString("rule", NoGroupeTaxes);
					}
					xmlOutput.WriteString(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", TauxTaxe));
					xmlOutput.WriteEndElement();

					xmlOutput.WriteElementString("ecotax", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}", Ecotaxe));

					xmlOutput.WriteElementString("meta", MetaDescription);

					xmlOutput.WriteElementString("description", Description);
				}

				xmlOutput.WriteStartElement("articles");

				foreach (var decli in Declinaisons)
				{
					decli.Render(xmlOutput);
				}

				xmlOutput.WriteEndElement();

				xmlOutput.WriteEndElement();
			}
		}
        #endregion

        #region Construction Massive des classifications produits (le système de catégorie Prestashop)

        /// <summary>
        /// Loads the whole classification tree for one site once, so parents can be looked up in
        /// memory.
        /// </summary>
        class ClassificationManager
        {
            Dictionary<string, InfoCategory> _Data = new Dictionary<string, InfoCategory>();

            public ClassificationManager(ContexteMetier ctx, long noSiSite)
            {
                // Rows come in level order, so a parent is normally loaded before its children and
                // GetInfoCategory finds it. A parent not yet loaded leaves the child without a
                // parent.
                ctx.SQLReader(string.Format(@"SELECT cl.no_classification, cl.no_classificationlien, cl.libelle, sicl.libelle AS s_libelle
                                                FROM classification AS cl 
                                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {0})
                                                ORDER BY t_niveau ASC", noSiSite), r =>
                                                {
                                                    var d = r.DataReader;

                                                    var p = d.GetString("no_classificationlien");
                                                    _Data[d.GetString("no_classification")] = new InfoCategory("c", d.GetString("no_classification"), d.GetFirstNonEmpty("s_libelle", "libelle"), p != null ? GetInfoCategory(p) : null);
                                                });
            }

            /// <summary>
            /// Returns the shared object, so SetPublished marks persist for every later user of
            /// this manager.
            /// </summary>
            public InfoCategory GetInfoCategory(string no)
            {
                if (_Data.ContainsKey(no))
                {
                    return _Data[no];
                }

                return null;
            }
        }

        #endregion

        #region Media (Images, documents, ...)

        /// <summary>
        /// Collects distinct photo ids during preparation for Execute to check and upload.
        /// </summary>
        class PhotosManager
        {
            HashSet<ulong> _Photos = new HashSet<ulong>();

            public int NbPhotos
            {
                get
                {
                    return _Photos.Count;
                }
            }

            public IEnumerable<ulong> Photos
            {
                get
                {
                    return _Photos;
                }
            }

            /// <summary>
            /// Takes a comma-separated list; blank entries and entries that are not unsigned
            /// integers are skipped, and null is ignored.
            /// </summary>
            public void Add(string photos)
            {
                if (photos == null)
                {
                    return;
                }

                foreach (var ph in photos.Split(','))
                {
                    ulong id = 0;
                    if (ph.Trim() != "" && ulong.TryParse(ph.Trim(), out id))
                    {
                        _Photos.Add(id);
                    }
                }
            }
        }
        #endregion

        #region Les promotions
        /// <summary>
        /// The discount of one article in one markdown step.
        /// </summary>
        class InfoPromoArticle
        {
            public string Reference;
            public string Ean;
            public decimal Rabais;
            public decimal Pourcentage;

            /// <summary>
            /// Rabais is the price cut excluding tax, and Pourcentage is the stored rate, checked
            /// against the sale price and sent as a percentage. Example: price 50.00, sale price
            /// 35.00, rate 0.30 and tax 0.20 give Rabais 12.50 and Pourcentage 30.
            /// </summary>
            public InfoPromoArticle(ContexteMetier ctx, LinkApi lnkApi, IDataReader data, int demarque)
            {
                var pva = data.GetDecimal("pva");

                this.Reference = data.GetString("ref");
                this.Ean = data.GetString("ean13");

                this.Rabais = (pva - data.GetDecimal("pvs" + demarque.ToString())) / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));

                this.Pourcentage = data.GetDecimal("p" + demarque.ToString());

                if (pva != 0)
                {
                    // When the stored rate does not reproduce the sale price at 2 decimals, the
                    // rate is recomputed from the prices: a sale price of 34.99 on 50.00 gives
                    // 0.3002, sent as 30.02.
                    if (Math.Round((1m - Pourcentage) * pva, 2) != Math.Round(data.GetDecimal("pvs" + demarque.ToString()), 2))
                    {
                        Pourcentage = (pva - data.GetDecimal("pvs" + demarque.ToString())) / pva;
                    }
                }

                Pourcentage *= 100;
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("discount");

                xmlOutput.WriteAttributeString("sku", Reference);

                if (Ean != null && Ean != "")
                {
                    xmlOutput.WriteAttributeString("ean", Ean);
                }

                xmlOutput.WriteAttributeString("amount", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F4}", Rabais));
                xmlOutput.WriteAttributeString("perc", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F4}", Pourcentage));

                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// One markdown step of a promotion: its name, its period, whether it is a sale rather than
        /// a promotion, and the articles it covers.
        /// </summary>
        class InfoPromo
        {
            public string Libelle;
            public DateTime From;
            public DateTime To;
            public bool Solde;
            public int Demarque;
            public List<InfoPromoArticle> Articles = new List<InfoPromoArticle>();

            public InfoPromo(ContexteMetier ctx, LinkApi lnkApi, IDataReader data, int demarque)
            {
                this.Demarque = demarque;
                this.Libelle = data.GetString("libelle");
                this.Solde = !data.GetBoolean("promotion");

                this.From = data.GetDateTime("date" + demarque.ToString());

                // A step ends one second before the next step starts. When there is no next date,
                // the next date's year is before 2000, or this is step 6, it ends at the last
                // second of the end date instead.
                var next = data.GetOptDateTime("date" + (demarque + 1).ToString());

                if (next == null || next.Value.Year < 2000 || demarque == 6)
                {
                    next = data.GetDateTime("date7");

                    this.To = next.Value.AddDays(1).AddSeconds(-1);
                }
                else
                {
                    this.To = next.Value.AddSeconds(-1);

                    // For a sale, the start and a next-step-bounded end both move forward by 8
                    // hours; an end taken from the end date does not move.
                    if (Solde)
                    {
                        To = To.AddHours(8);
                    }
                }

                if (Solde)
                {
                    From = From.AddHours(8);
                }
            }

            public void Add(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                Articles.Add(new InfoPromoArticle(ctx, lnkApi, data, Demarque));
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("discounts");

                xmlOutput.WriteAttributeString("from", StringSQL.FormatSQLDateTime(From));
                xmlOutput.WriteAttributeString("to", StringSQL.FormatSQLDateTime(To));
                xmlOutput.WriteAttributeString("solde", Solde ? "1" : "0");
                xmlOutput.WriteAttributeString("name", Libelle);

                foreach (var a in Articles)
                {
                    a.Render(xmlOutput);
                }

                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// All promotions of one product key, with the union of its article references and EANs.
        /// Steps are keyed by store promotion number and step number.
        /// </summary>
        class InfoPromoProduct
        {
            public Dictionary<string, InfoPromo> Promotions = new Dictionary<string, InfoPromo>();

            public HashSet<string> Ref = new HashSet<string>();
            public HashSet<string> Ean = new HashSet<string>();

            public InfoPromoProduct(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                string d = data.GetString("ref");

                if (d != null)
                {
                    foreach (var e in d.Split(','))
                    {
                        Ref.Add(e);
                    }
                }

                d = data.GetString("ean13");

                if (d != null)
                {
                    foreach (var e in d.Split(','))
                    {
                        Ean.Add(e);
                    }
                }
            }

            public void Add(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                string d = data.GetString("ref");

                if (d != null)
                {
                    foreach (var e in d.Split(','))
                    {
                        Ref.Add(e);
                    }
                }

                d = data.GetString("ean13");

                if (d != null)
                {
                    foreach (var e in d.Split(','))
                    {
                        Ean.Add(e);
                    }
                }

                // Each row adds its article to every step from 1 to ndemarque. For example,
                // ndemarque 3 on store promotion 12 uses keys 12/1, 12/2 and 12/3, each priced
                // from its own columns.
                var nbDemarques = data.GetInt32("ndemarque");

                for (int demarque = 1; demarque <= nbDemarques; demarque++)
                {
                    var code = (new StringBuilder()).Append(data.GetString("no_soldemagasin")).Append("/").Append(demarque).ToString();

                    if (!Promotions.ContainsKey(code))
                    {
                        Promotions.Add(code, new InfoPromo(ctx, lnkApi, data, demarque));
                    }

                    Promotions[code].Add(ctx, lnkApi, data);
                }
            }

            /// <summary>
            /// References are always written, even when empty; EANs are written only when present.
            /// </summary>
            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("productdiscountplan");

                xmlOutput.WriteAttributeString("skus", string.Join(",", Ref));

                if (Ean.Count > 0)
                {
                    xmlOutput.WriteAttributeString("eans", string.Join(",", Ean));
                }

                foreach (var promotion in Promotions.Values)
                {
                    promotion.Render(xmlOutput);
                }

                xmlOutput.WriteEndElement();
            }
        }
        #endregion

        #region Les stocks

        /// <summary>
        /// Stock of one variant-size pair in one store.
        /// </summary>
        class InfoStockWarehouse
        {
            public int Code;
            public int Stock;

            public InfoStockWarehouse(IDataReader data)
            {
                Code = data.GetInt32("code_magasin");
                // When the variant's site flags contain the StockInfini bit, 999 is sent instead
                // of the real quantity.
                Stock = (data.GetInt32("flags") & (int)MetierMagasin.TypeMagasins.StockInfini) == (int)MetierMagasin.TypeMagasins.StockInfini ? 999 : data.GetInt32("qte");
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("warehouse");
                xmlOutput.WriteAttributeString("code", Code.ToString());
                xmlOutput.WriteValue(Stock);
                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// Stock, prices and references of one variant-size pair across the stock stores.
        /// </summary>
        class InfoStock
        {
            public String NoLibTaille;
            public String NoCritmod;
            public string Reference;
            public string Ean;
            public decimal PA;
            public decimal PVA;

            public List<InfoStockWarehouse> Stocks = new List<InfoStockWarehouse>();

            public InfoStock(IDataReader data)
            {
                NoCritmod = data.GetString("no_critmod");
                NoLibTaille = data.GetString("no_libtaille");
                Reference = data.GetString("ref");
                Ean = data.GetString("ean13");
            }

            /// <summary>
            /// Prices are taken only from the row of the reference store, the sale price excluding
            /// tax; a pair without that store sends no prices.
            /// </summary>
            public void Add(LinkApi lnkApi, IDataReader data)
            {
                var warehouseStock = new InfoStockWarehouse(data);

                if (warehouseStock.Code == lnkApi.Configuration.CodeMagasinRef)
                {
                    PA = data.GetDecimal("pa");
                    PVA = data.GetDecimal("pva") / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));
                }

                Stocks.Add(warehouseStock);
            }

            /// <summary>
            /// Prices are written only when positive and allowed by the SendPAHT and
            /// DontManagePrice options. Per-store quantities are left out when NoStockSync is set.
            /// </summary>
            public void Render(LinkApi lnkApi, XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("stock");
                xmlOutput.WriteAttributeString("sku", Reference);

                if (Ean != null && Ean != "")
                {
                    xmlOutput.WriteAttributeString("ean", Ean);
                }

                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.SendPAHT) > 0)
                {
                    if (PA > 0)
                    {
                        xmlOutput.WriteElementString("wp", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}", PA));
                    }
                }

                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0)
                {
                    if (PVA > 0)
                    {
                        xmlOutput.WriteElementString("sp", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}", PVA));
                    }
                }

                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0)
                {
                    foreach (InfoStockWarehouse store in Stocks)
                    {
                        store.Render(xmlOutput);
                    }
                }

                xmlOutput.WriteEndElement();
            }
        }
        #endregion
        #endregion
    }
}
