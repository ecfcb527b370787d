/*
 * Models one row of table app_access, an application's access record, and its pairing cycle.
 * NewAssociation resets the credentials and issues a six-digit PIN that is unique in the table and
 * has an expiry. LoadFromPinCode finds the record by that PIN. ValidateAssociation then swaps the
 * PIN for a GUID, a random AES key and a secret, of which only the SHA-256 hash is kept. Later
 * calls authenticate through LoadFromGuidAndSecret or CheckSecret, which hash the presented secret
 * the same way. Per-type behaviour comes from the AppDescriptionAttribute on each AppType member,
 * and accessors change only the in-memory _App row until Sauvegarde runs.
 */
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using Newtonsoft.Json;
using TemplateObjet;
using TemplateObjet.API;
using IOLicence;
using IOLicence.V2;
using System.Linq;
using System.Text;

namespace norroZo.Core
{
    /// <summary>
    /// Never stored: GetAppAccessStatus derives it from the flags, PIN and secret. The Description
    /// texts are French labels.
    /// </summary>
    public enum MetierAppStatus
    {
        [Description("En cours d'association")]
        EnCoursAssociation = 0,
        [Description("Active")]
        Active = 1,
        [Description("Suspendue")]
        Suspendue = 2,
        [Description("Expirée")]
        Expire = 3
    }

    /// <summary>
    /// SetAppAccessTypeApplication stores the member's integer in app_id and
    /// GetAppAccessTypeApplication casts it back, so existing numbers must keep their values; the
    /// attribute on each member gives its title, granted web APIs, URL path, bind path and licence
    /// options.
    /// </summary>
    public enum AppType
    {
        [AppDescription(Title = "Service de réplication", Description = "Connecte vos boutiques entre-elles pour bénéficier des communications en temps réel", WebApiList = "Replication", Licence = IOLicenceOptions.AutoSave | IOLicenceOptions.Purge | IOLicenceOptions.Fiscalisation)]
        ServiceRep = 0,

        /// <summary>
        /// The only member with UseProfil set, so its accesses need an explicit profile number (see
        /// ListCheckData); it also replaces the default BindPath with a query-string form.
        /// </summary>
        [AppDescription(Title = "Polaris +", Description = "Un compagnon pour consulter vos données sur votre mobile", UseProfil = true, WebApiList = "PolarisPlus", BindPath = "/?&pincode={pincode}", Path = "/polarisplus")]
        PolarisPlus = 1,

        [AppDescription(Title = "WebCatalog", Description = "Votre catalogue Web 2.0 sur borne dédiée ou tablette en magasin pour que vos clients ou vos vendeurs puissent consulter votre catalogue de produits", WebApiList = "WebConnect", Licence = IOLicenceOptions.Stock | IOLicenceOptions.SingleStock, Path = "/webcatalog")]
        WebCatalog = 2,

        [AppDescription(Title = "WebConnect", Description = "Un webservice pour exploiter votre catalogue et vos données depuis votre site Internet", WebApiList = "WebConnect")]
        WebConnect = 3,

        [AppDescription(Title = "Meta Central", Path = "/api/Meta", Description = "Vous permet de connecter un autre système Polaris au vôtre", WebApiList = "Meta")]
        MetaCentral = 4,
    }

    /// <summary>
    /// Fields a member leaves unset keep their defaults: no Path, the fragment-style BindPath with
    /// a {pincode} placeholder, no licence options and no granted APIs.
    /// </summary>
    public class AppDescriptionAttribute : Attribute
    {
        public HashSet<string> WebApiGranted = new HashSet<string>();
        public string Title;
        public string Description;
        /// <summary>
        /// Comma-separated view over WebApiGranted. Setting it clears the set, trims each item and
        /// drops empty items and duplicates, e.g. " A, ,B,A" gives {A, B}. Getting it joins the set
        /// with bare commas. A null value throws on Split.
        /// </summary>
        public string WebApiList
        {
            get
            {
                return string.Join(",", WebApiGranted);
            }
            set
            {
                WebApiGranted.Clear();
                foreach (string item in value.Split(','))
                {
                    string v = item.Trim();
                    if (v != "")
                        WebApiGranted.Add(v);
                }
            }
        }
        public bool UseProfil;
        public string Path;
        public string BindPath = "/#/bind/{pincode}";
        public IOLicenceOptions Licence = IOLicenceOptions.None;

        public AppDescriptionAttribute()
        {
        }
    }

    public class MetierAppAccess : CMetier
    {
        /// <summary>
        /// The app_access row behind every getter and setter, assigned in NewClass.
        /// </summary>
        private TClassTable _App;
        public const string PublicDN = "public-apps.example";

        public MetierAppAccess()
        {
            TransactionClient = false;
            RepPriorities = RepPriorities.High;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _App = new TClassTable(Parent, new Ref_MetierAppAccess(), ContexteCMetier);
            return new TClassTable[] { _App };
        }

        public long GetAppAccessNo()
        {
            // A record that was never loaded has no number, so 0 means "not found"; every Load*
            // helper below relies on this to return null.
            object v = _App["no_app_access"];
            if (v == null)
                return 0;
            return (long)v;
        }

        public string GetAppAccessTitle()
        {
            return (string)_App["title"];
        }

        public string GetAppAccessGuid()
        {
            // Creates the GUID on first read. The "B" format wraps it in braces, which the two
            // Substring calls strip, leaving the 36-character hyphenated form. It is only set in
            // the row and is stored by the next Sauvegarde.
            if (_App["guid"] == null)
            {
                string newGuid = Guid.NewGuid().ToString("B").Substring(1);
                newGuid = newGuid.Substring(0, newGuid.Length - 1);
                _App["guid"] = newGuid;
            }
            return (string)_App["guid"];
        }

        public int GetAppAccessPinCode()
        {
            // A null PIN reads as 0, which GetAppAccessStatus treats as no pairing in progress.
            if (_App["pin_code"] == null)
                return 0;
            return (int)_App["pin_code"];
        }

        public DateTime GetAppAccessPinValidity()
        {
            // Unboxing a null value fails, so this works only while a pairing is pending;
            // ValidateAssociation clears the column.
            return (DateTime)_App["pin_validity"];
        }

        public string GetAppAccessNoRepReplicateur()
        {
            return Convert.ToString(_App["no_rep_replicateur"]);
        }

        public Dictionary<string,object> GetAppAccessOptions()
        {
            // Options are kept as JSON text, and a null or empty column yields an empty
            // dictionary. Json.NET returns nested objects and arrays as JObject/JArray and whole
            // numbers as long, not as their original types.
            string opts = (string)_App["options"];
            if (opts != null && opts != "")
                return JsonConvert.DeserializeObject(opts,typeof(Dictionary<string,object>), new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                }) as Dictionary<string, object>;
            return new Dictionary<string, object>();
        }

        public bool GetAppAccessSuspended()
        {
            // Integer flag in which any positive value counts. Ref_MetierAppAccess sets it to 0
            // when a row is constructed, so the unboxing has a value.
            return (int)_App["suspended"] > 0;
        }

        public bool GetAppAccessQuarantaine()
        {
            return (int)_App["quarantaine"] > 0;
        }

        /// <summary>
        /// Checked in priority order. A quarantined or suspended access is Suspendue even with a
        /// PIN pending, a nonzero PIN means pairing, a missing secret means Expire, and Active is
        /// the remaining case. Example: flags 0, pin_code 123456 and app_secret null give
        /// EnCoursAssociation, which is the state NewAssociation leaves.
        /// </summary>
        public MetierAppStatus GetAppAccessStatus()
        {
            if(GetAppAccessQuarantaine() || GetAppAccessSuspended())
                return MetierAppStatus.Suspendue;

            if (GetAppAccessPinCode() != 0)
                return MetierAppStatus.EnCoursAssociation;

            if (_App["app_secret"] == null)
                return MetierAppStatus.Expire;

            return MetierAppStatus.Active;
        }

        public AppType GetAppAccessTypeApplication()
        {
            return (AppType)_App["app_id"];
        }

        /// <summary>
        /// For UseProfil types the stored profile is returned as is, or 0 when unset. For the other
        /// types a missing or zero profile falls back to 16384, the same value ListCheckData writes
        /// for them.
        /// </summary>
        public long GetAppAccessNoProfil()
        {
            if(GetAppInfo().UseProfil)
            {
                if (_App["no_profil"] != null)
                    return (long)_App["no_profil"];
                else
                    return 0;
            }
            if (_App["no_profil"] != null && (long)_App["no_profil"] != 0)
                return (long)_App["no_profil"];
            return 16384;
        }

        public byte[] GetAppAccessSharedKey()
        {
            // Stored as Base64 text and decoded back to bytes; ValidateAssociation puts a freshly
            // generated AesManaged key here, which is 256 bits by default.
            if (_App["shared_key"] == null)
                return null;
            return Convert.FromBase64String((string)_App["shared_key"]);
        }

        public IOLicence.V2.Rights GetAppAccessRights()
        {
            return Rights.FromJSON((string)_App["rights"]);
        }

        /// <summary>
        /// Starts or restarts pairing. It clears quarantine, suspension, shared key and secret, so
        /// earlier credentials no longer match LoadFromGuidAndSecret. It binds the access to the
        /// caller's replicator and sets the PIN expiry, 48 hours unless given. It saves and returns
        /// the PIN padded to six digits, e.g. 4271 becomes "004271".
        /// </summary>
        public string NewAssociation(ContexteMetier ctx, TimeSpan? associationValidityTime = null)
        {
            // Invalider
            _App["quarantaine"] = 0;
            _App["suspended"] = 0;
            _App["shared_key"] = null;
            _App["app_secret"] = null;
            _App["no_rep_replicateur"] = ctx.NoReplicateur;
            _App["pin_validity"] = DateTime.Now.Add(associationValidityTime ?? new TimeSpan(48, 0, 0));

            // Generation du pincode
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            var iBuf = new byte[4];
            int newPinCode;
            do
            {
                rng.GetBytes(iBuf);
                // Four random bytes read as an int, made positive and cut to their last six
                // digits, giving 0 to 999999; e.g. -1234567 becomes 1234567, then 234567. The loop
                // redraws until no app_access row of any replicator holds that PIN.
                newPinCode = Math.Abs(BitConverter.ToInt32(iBuf, 0)) % 1000000;
            }
            while (ctx.SqlQueryScalar<int>($"SELECT COUNT(no_app_access) FROM app_access WHERE pin_code = {newPinCode}", 0) > 0);
            _App["pin_code"] = newPinCode;
            Sauvegarde(ctx);
            return newPinCode.ToString("D6");
        }

        /// <summary>
        /// Completes pairing by creating a random AES key and a random 32-byte secret. The key is
        /// stored in Base64, but for the secret only its hash is stored. Clearing the PIN and its
        /// expiry makes GetAppAccessStatus return Active. The clear secret exists only in the
        /// returned tuple and cannot be read back later.
        /// </summary>
        public (string guid, string sharedkey, string secret) ValidateAssociation(ContexteMetier ctx)
        {
            // Generation du secret
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // Reading the GUID here creates it if missing, so it is saved together with the new
            // credentials.
            string guid = GetAppAccessGuid();

            var aes = new AesManaged();
            aes.GenerateKey();

            var random = new byte[32];
            rng.GetBytes(random);

            // The client receives the Base64 text of the 32 bytes (44 characters), and MakeSecret
            // hashes this text, not the raw bytes.
            var secret = Convert.ToBase64String(random);
            _App["shared_key"] = Convert.ToBase64String(aes.Key);
            _App["app_secret"] = MakeSecret(secret);

            _App["pin_validity"] = null;
            _App["pin_code"] = null;
            Sauvegarde(ctx);
            return (guid, Convert.ToBase64String(aes.Key), secret);
        }

        public static AppDescriptionAttribute GetAppInfo(AppType typeApp)
        {
            // Falls back to a default attribute when the member has none, so callers can read its
            // fields without a null check.
            var attr = EnumDescription.ReturnAttribute(typeof(AppDescriptionAttribute), typeApp) as AppDescriptionAttribute;
            if (attr != null)
                return attr;
            return new AppDescriptionAttribute();
        }

        public AppDescriptionAttribute GetAppInfo()
        {
            return GetAppInfo(GetAppAccessTypeApplication());
        }

        public string GetAppUrl(ContexteReplicateur ctx)
        {
            var appInfo = GetAppInfo();
            StringBuilder url = new StringBuilder();
            url.Append("https://");
            url.Append(ctx.Daemon.Environment.Domain);
            url.Append(":");
            url.Append(ctx.Daemon.Environment.SecuredPort);
            if (appInfo.Path != null)
                url.Append(appInfo.Path);
            else
            {
                url.Append("/api/");
                var webapis = appInfo.WebApiGranted;
                if (webapis.Count == 1)
                {
                    foreach (string s in webapis) url.Append(s);
                }
            }
            return url.ToString();
        }

        public void SetAppAccessNoProfil(long no_profil)
        {
            _App["no_profil"] = no_profil;
        }

        public void SetAppAccessNoRepReplicateur(long no_rep_replicateur)
        {
            _App["no_rep_replicateur"] = no_rep_replicateur;
        }

        public void SetAppAccessTypeApplication(AppType typeApp)
        {
            _App["app_id"] = (int)typeApp;
        }

        public void SetAppAccessTitle(string nom)
        {
            _App["title"] = nom;
        }

        public void SetAppAccessOptions(Dictionary<string,object> options)
        {
            // Null or empty options are stored as an empty string, which GetAppAccessOptions reads
            // back as an empty dictionary.
            if(options == null || options.Count == 0)
            {
                _App["options"] = "";
            }
            else
            {
                _App["options"] = JsonConvert.SerializeObject(options, Formatting.Indented, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                });
            }
        }

        public void SetAppAccessRights(Rights rights)
        {
            // Null rights are stored as an empty string, and GetAppAccessRights passes the stored
            // text unchanged to Rights.FromJSON.
            _App["rights"] = rights != null ? rights.ToJSON() : "";
        }

        public void SetAppAccessSuspended(bool valeur)
        {
            _App["suspended"] = valeur ? 1 : 0;
        }

        public void SetAppAccessQuarantaine(bool valeur)
        {
            _App["quarantaine"] = valeur ? 1 : 0;
        }

        /// <summary>
        /// Each Load* helper loads by a SQL condition and returns null when GetAppAccessNo shows
        /// that no row matched; string arguments are escaped before being put in the condition.
        /// </summary>
        public static MetierAppAccess LoadFromGuid(ContexteMetier ctx, string guid)
        {
            MetierAppAccess app = new MetierAppAccess();
            app.Load(ctx, new ChampWhere("app_access", $"app_access.guid = '{FormatString.SqlEscape(guid)}'"));
            if (app.GetAppAccessNo() == 0)
                return null;

            return app;
        }

        public static MetierAppAccess LoadFromNo(ContexteMetier ctx, long noAppAccess)
        {
            MetierAppAccess app = new MetierAppAccess();
            app.Load(ctx, new ChampWhere("app_access", $"app_access.no_app_access = {noAppAccess}"));
            if (app.GetAppAccessNo() == 0)
                return null;

            return app;
        }

        /// <summary>
        /// Matches only a PIN that belongs to the given replicator, is not quarantined and has not
        /// expired by the database clock (NOW()). Suspension is not checked here.
        /// </summary>
        public static MetierAppAccess LoadFromPinCode(ContexteMetier ctx, string no_rep_replicateur, int pincode)
        {
            MetierAppAccess app = new MetierAppAccess();
            app.Load(ctx, new ChampWhere("app_access", $"app_access.quarantaine = 0 AND app_access.no_rep_replicateur = '{FormatString.SqlEscape(no_rep_replicateur)}' AND app_access.pin_code = '{pincode}' AND app_access.pin_validity >= NOW()"));
            if (app.GetAppAccessNo() == 0)
                return null;

            return app;
        }

        /// <summary>
        /// Base64 of the SHA-256 of the secret's UTF-8 bytes. LoadFromGuidAndSecret repeats this
        /// formula inline, so both must change together.
        /// </summary>
        private string MakeSecret(string clearSecret)
        {
            return Convert.ToBase64String(
                SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(clearSecret)));
        }

        public bool CheckSecret(string clearSecret)
        {
            // A record without a secret never matches, since the computed hash is never null.
            return (string)_App["app_secret"] == MakeSecret(clearSecret);
        }

        public static MetierAppAccess LoadFromGuidAndSecret(ContexteMetier ctx, string guid, string secret)
        {
            MetierAppAccess app = new MetierAppAccess();
            // Authenticates inside the query: the presented secret is hashed as in MakeSecret and
            // compared with app_secret, and quarantined accesses are excluded.
            app.Load(ctx, new ChampWhere("app_access", $"app_access.quarantaine = 0 AND app_access.guid = '{FormatString.SqlEscape(guid)}' AND app_access.app_secret = '{Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(secret)))}'"));
            if (app.GetAppAccessNo() == 0)
                return null;

            return app;
        }

        [ErreurAttribut(@"1 : Titre non défini
                          2 : GUID non défini
                          3 : NoProfil non défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> listErreur = new List<int>();

            var attr = GetAppInfo();

            if (_App["no_profil"] == null || (long)_App["no_profil"] == 0)
            {
                if (!attr.UseProfil)
                    SetAppAccessNoProfil(16384);
                else
                    listErreur.Add(3);
            }

            if (GetAppAccessTitle() == "" || GetAppAccessTitle() == null)
                listErreur.Add(1);

            if (GetAppAccessGuid() == "" || GetAppAccessGuid() == null)
                listErreur.Add(2);

            return listErreur;
        }

        private class Ref_MetierAppAccess : TRefTable
        {
            public Ref_MetierAppAccess()
                : base("app_access")
            {
                // New rows start with quarantaine and suspended at 0, so GetAppAccessQuarantaine
                // and GetAppAccessSuspended can unbox them.
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    e.Parent["quarantaine"] = 0;
                    e.Parent["suspended"] = 0;
                };
            }
        }

        /// <summary>
        /// Credentials sent to a client once pairing succeeds. GetApiKey joins GUID and clear
        /// secret with a slash, as "guid/secret".
        /// </summary>
        [Description("Donnée de connexion")]
        public class AppIdResponse
        {
            [Description("URL du service")]
            public string URL;
            [Description("Identifiant de l'accès")]
            public string Guid;
            [Description("Secret (eq. mot de passe) de l'accès")]
            public string Secret;
            [Description("Clé partagée")]
            public string SharedKey;

            public string GetApiKey()
            {
                return Guid + "/" + Secret;
            }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this, Formatting.Indented);
            }

            public static AppIdResponse FromJson(string jsonString)
            {
                return JsonConvert.DeserializeObject<AppIdResponse>(jsonString);
            }
        }

        /// <summary>
        /// What a client needs to start pairing: the service URL, the certificate fingerprint and
        /// the six-digit PIN as text.
        /// </summary>
        [Description("Donnée de réassociation")]
        public class AppBindResponse
        {
            [Description("URL du service")]
            public string URL;
            [Description("Empreinte du certificat")]
            public string CFP;
            [Description("Code PIN à entrer pour valider l'association")]
            public string PinCode;
        }
    }

}
