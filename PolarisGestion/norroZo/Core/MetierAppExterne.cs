/*
 * Models a row of table app_externe, a device pairing request identified by GUID and PIN.
 * SetAppExterneInfo fills a pending request stamped with the current UTC time. The static queries
 * find pending, non-quarantined requests younger than five minutes. AutoriseEtSauve binds a
 * request to a profile, quarantines the record it replaces, and saves both. Accessors only change
 * the in-memory _App row.
 */
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TemplateObjet;
using TemplateObjet.API;

namespace norroZo.Core
{
    public class MetierAppExterne : CMetier
    {
        public enum TypeBind
        {
            Internal = 0,
            External = 1
        }

        public enum TypeApplication
        {
            [Description("Compagnon Polaris")]
            Companion = 1
        }

        /// <summary>
        /// Stored as an integer in column status; the PIN queries filter on status = 0, which is
        /// Pending.
        /// </summary>
        public enum Status
        {
            [Description("En attente")]
            Pending = 0,
            [Description("Associé")]
            Bound = 1
        }

        private TClassTable _App;

        public MetierAppExterne()
        {
            TransactionClient = false;
            RepPriorities = RepPriorities.High;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _App = new TClassTable(Parent, new Ref_MetierAppExterne(), ContexteCMetier);
            return new TClassTable[] { _App };
        }

        public long GetAppExterneNo()
        {
            // Needs a loaded row, because a null number cannot be unboxed to long.
            return (long)_App["no_app_externe"];
        }

        public string GetAppExterneNom()
        {
            return (string)_App["nom"];
        }

        public string GetAppExterneGUID()
        {
            return (string)_App["guid"];
        }

        public int GetAppExterneCodePIN()
        {
            return (int)_App["code_pin"];
        }

        public string GetAppExterneCleAcces()
        {
            return (string)_App["cle_acces"];
        }

        public string GetAppExterneNoProfil()
        {
            // The profile number is kept as text; AutoriseEtSauve writes it from a long.
            return Convert.ToString(_App["no_profil"]);
        }

        public string GetAppExterneOptions()
        {
            return (string)(_App["options"]);
        }

        public Status GetAppExterneStatus()
        {
            return (Status)_App["status"];
        }

        public TypeApplication GetAppExterneTypeApplication()
        {
            return (TypeApplication)_App["type_application"];
        }

        public TypeBind GetAppExterneTypeBind()
        {
            return (TypeBind)_App["type_bind"];
        }

        public DateTime GetAppExterneAssociationDate()
        {
            // SetAppExterneInfo stores the date in UTC, and it is turned into local time on read.
            return ((DateTime)_App["association_date"]).ToLocalTime();
        }

        public DateTime GetAppExterneAssociationExpirationDate()
        {
            // The local association time plus 20 minutes; e.g. association at 10:00 gives 10:20.
            return GetAppExterneAssociationDate().AddMinutes(20);
        }

        public void SetAppExterneNoProfil(string no_profil)
        {
            _App["no_profil"] = no_profil;
        }

        public void SetAppExterneNom(string nom)
        {
            _App["nom"] = nom;
        }

        public void SetAppExterneOptions(string options)
        {
            _App["options"] = options;
        }

        public void SetAppExterneQuarantaine(string valeur)
        {
            _App["quarantaine"] = valeur;
        }

        /// <summary>
        /// Sets up a pending request. GUID, name and replaced GUID are trimmed and lower-cased, and
        /// the key is only trimmed. association_date is set to now in UTC, which starts the
        /// five-minute window of the PIN queries. A null guid, name or key throws on Trim, and the
        /// empty default for replaceGUID means nothing is replaced.
        /// </summary>
        public void SetAppExterneInfo(TypeBind typeBind, TypeApplication typeApplication, string guid, string nomPeripherique, int codePIN, string cle, string replaceGUID = "")
        {
            _App["guid"] = guid.Trim().ToLower();
            _App["status"] = (int)Status.Pending;
            _App["nom"] = nomPeripherique.Trim().ToLower();
            _App["cle_acces"] = cle.Trim();
            _App["code_pin"] = codePIN;
            _App["remplace_guid"] = replaceGUID.Trim().ToLower();
            _App["association_date"] = DateTime.UtcNow;
            _App["type_bind"] = (int)typeBind;
            _App["type_application"] = (int)typeApplication;
        }

        /// <summary>
        /// Accepts the request: the PIN becomes 0 so it no longer matches, the profile is stored as
        /// text and the status becomes Bound. If a GUID to replace is recorded, that record is
        /// quarantined and saved first, which removes it from the quarantaine = 0 queries. This
        /// record is saved afterwards, in a separate call.
        /// </summary>
        public void AutoriseEtSauve(ContexteMetier ctx, long no_profil)
        {
            _App["code_pin"] = 0;
            _App["no_profil"] = no_profil.ToString();
            _App["status"] = (int)Status.Bound;

            if (_App["remplace_guid"] != null && ((string)_App["remplace_guid"]) != "")
            {
                var remplaceApp = LoadFromGUID(ctx, (string)_App["remplace_guid"]);
                if (remplaceApp != null)
                {
                    remplaceApp.SetAppExterneQuarantaine("1");
                    remplaceApp.Sauvegarde(ctx);
                }
            }
            Sauvegarde(ctx);
        }

        public static MetierAppExterne LoadFromNo(ContexteMetier Contexte, string No_AppExterne)
        {
            MetierAppExterne c = new MetierAppExterne();
            // Unlike LoadFromGUID, returns the object even when no row matched. A null number is
            // turned into an empty string before escaping.
            c.Load(Contexte, new ChampWhere("app_externe", $"app_externe.no_app_externe = '{FormatString.SqlEscape(No_AppExterne ?? "")}'"));
            return c;
        }

        public static MetierAppExterne LoadFromGUID(ContexteMetier Contexte, string guid)
        {
            MetierAppExterne c = new MetierAppExterne();
            c.Load(Contexte, new ChampWhere("app_externe", $"app_externe.guid = '{FormatString.SqlEscape(guid)}'"));
            // IsCreation means no existing row was loaded, which is reported here as null.
            if (c.IsCreation())
                return null;
            return c;
        }

        public static List<string> GetValidNoMetierAppExterneWithPINCode(ContexteMetier ctx, int pinCode)
        {
            List<string> results = new List<string>();
            // Lists pending, non-quarantined requests with this PIN whose association_date plus
            // five minutes is still after the current UTC time, oldest first; e.g. a request
            // created at 10:00:00 UTC is listed until 10:05:00.
            ctx.SQLReader($@"SELECT no_app_externe 
                                                FROM app_externe 
                                                WHERE code_pin = {pinCode} AND quarantaine = 0 AND status = 0 AND (association_date + interval '5 minute') > '{StringSQL.FormatSQLDateTime(DateTime.UtcNow)}' ORDER BY association_date ASC", r => results.Add(r.DataReader.GetString(0)));
            return results;
        }

        public static HashSet<int> GetValidPINCodes(ContexteMetier ctx)
        {
            HashSet<int> results = new HashSet<int>();
            // Same five-minute filter as above, returning each PIN of the live pending requests
            // once.
            ctx.SQLReader($@"SELECT DISTINCT code_pin 
                                  FROM app_externe 
                                  WHERE quarantaine = 0 AND status = 0 AND (association_date + interval '5 minute') > '{StringSQL.FormatSQLDateTime(DateTime.UtcNow)}'", r => results.Add(r.DataReader.GetInt32(0)));
            return results;
        }

        [ErreurAttribut(@"1 : Nom du préiphérique non défini
                         2 : GUID non défini
                         3 : Clé de sécurité non définie")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Adds code 1, 2 and 3 for a missing name, GUID or key, in that order.
            List<int> listErreur = new List<int>();

            if (GetAppExterneNom() == "" || GetAppExterneNom() == null)
                listErreur.Add(1);

            if (GetAppExterneGUID() == "" || GetAppExterneGUID() == null)
                listErreur.Add(2);

            if (GetAppExterneCleAcces() == "" || GetAppExterneCleAcces() == null)
                listErreur.Add(3);

            return listErreur;
        }

        private class Ref_MetierAppExterne : TRefTable
        {
            public Ref_MetierAppExterne() : base("app_externe")
            {
                // The handler is empty, so new app_externe rows get no default column values.
                base.EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                };
            }
        }
    }
}
