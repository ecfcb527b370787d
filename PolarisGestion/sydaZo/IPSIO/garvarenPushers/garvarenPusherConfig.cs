/*
 * Builds the configuration message for one site. ComputeGetDataQuery selects the si_site row
 * together with its template path, its currency, the highest photo number of its photo sequence,
 * and its payment_config and params XML. CompletePushMessage runs that query and writes each row
 * as a series of <config> name/value elements through AddConfig. The reader takes the revision
 * from columns 0 and 1 by position, so the SELECT column order is part of the contract between the
 * two methods. ComputeAdditionalGetDataWhere narrows the queries built by the base class to the
 * configured site.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using sydaZo;
using sydaZo.GestionCdes;
using sydaZo.GestionCdes.Enums;
using sydaZo.Parametrage;
using sydaZo.Parametrage.PaymentsConfig;

namespace sydaZo.IPSIO.garvarenPushers
{
    /// <summary>
    /// Pusher pour les configurations de site
    /// </summary>
    [Obsolete]
    internal class garvarenPusherConfig : garvarenPusher
    {
        /// <summary>
        /// Passes the base the exposed name, the table, the alias, a limit of 200 and a translated
        /// display name. The t alias must match the t. prefixes used throughout this class.
        /// </summary>
        public garvarenPusherConfig() : base("config", "si_site", "t", 200, LoadResources.LoadPack.PseudoTranslate("Configurations")) { }

        /// <summary>
        /// Ajout des paramètres au message
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="OptName"></param>
        /// <param name="Value"></param>
        void AddConfig(StringBuilder Message, string OptName, string Value)
        {
            // Writes
            // <config><param_name>OptName</param_name><param_value>Value</param_value></config>.
            // Only the value goes through HtmlEncode, so OptName is written as is, and callers
            // pass fixed uppercase keys.
            Message.Append("<config>");
            Message.Append("<param_name>");
            Message.Append(OptName);
            Message.Append("</param_name>");
            Message.Append("<param_value>");
            Message.Append(System.Web.HttpUtility.HtmlEncode(Value));
            Message.Append("</param_value>");
            Message.Append("</config>");
        }

        /// <summary>
        /// The base's return value says whether it already wrote a condition, and only in that case
        /// is an AND needed before the site filter. With NoSiSite 3 and an empty base clause, the
        /// result is "t.no_si_site = 3". Returning true reports that the clause is now non-empty.
        /// </summary>
        protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
        {
            if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config))
            {
                StringToComplete.Append(" AND ");
            }
            StringToComplete.Append("t.no_si_site = ");
            StringToComplete.Append(Config.NoSiSite);
            return true;
        }

        /// <summary>
        /// t_lastmodif and no_si_site must stay the first two columns because CompletePushMessage
        /// reads them by index 0 and 1. DeleteDetector writes the third column, which is why a
        /// comma follows it.
        /// </summary>
        public override string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
        {
            StringBuilder SQLQuery = new System.Text.StringBuilder();

            SQLQuery.Append("SELECT ");
                SQLQuery.Append("t.t_lastmodif, t.no_si_site, ");
                DeleteDetector(SQLQuery, Config);
                // no_photo is the largest photo number listed for the site's photo sequence.
                // payment_config and params hold XML that CompletePushMessage deserializes.
                SQLQuery.Append(", t.*, tpl.path, mn.symbole, mn.no_monnaies, (SELECT MAX(no_photo) FROM listesequencephoto WHERE no_sequencephoto = t.no_sequencephoto) AS no_photo, t.payment_config, t.params ");
            SQLQuery.Append("FROM si_site AS t ");
            // These are LEFT JOINs, so the site row is kept even without a template, store or
            // currency, and the joined columns then come back null.
            SQLQuery.Append("LEFT JOIN si_template AS tpl ON (tpl.no_si_template = t.no_si_template) ");
            SQLQuery.Append("LEFT JOIN magasin AS m USING (no_magasin) ");
            SQLQuery.Append("LEFT JOIN monnaies AS mn USING (no_monnaies) ");
            // The site filter is always written and ends with AND, so each branch below must
            // append exactly one more condition.
            SQLQuery.AppendFormat("WHERE t.no_si_site IN ({0}) AND ", Config.NoSiSite);

            // ID and REV are the only accepted query types; any other value throws
            // ArgumentException.
            switch (TypeQuery)
            {
                case IPSIOQueryType.ID:
                    SQLQuery.Append("t.no_si_site IN ({0}) ");
                    break;
                case IPSIOQueryType.REV:
                    // REV adds the base's last-modification condition, then orders by the primary
                    // key and caps the result at LimitTip rows.
                    SQLQuery.Append(GetTLastModif(null, null));
                    SQLQuery.Append(" ");
                    SQLQuery.Append(GetOrderBy(TableAlias, SQLPrimaryKey, null));
                    SQLQuery.Append(" LIMIT ");
                    SQLQuery.Append(LimitTip);
                    break;
                default:
                    throw new ArgumentException();
            }

            return SQLQuery.ToString();
        }

        /// <summary>
        /// Runs Query and appends one block of config elements per row to Message. Returns the
        /// revision of the last row read, or garvarenRevision.Empty when no row comes back.
        /// UpdatedIds receives the no_si_site of every row read.
        /// </summary>
        public override garvarenRevision CompletePushMessage(ContexteReplicateur ctx, StringBuilder Message, garvarenSite Config, string Query,
                                                        bool directID, out List<string> UpdatedIds)
        {
            List<string> updatedIds = new List<string>();
            garvarenRevision lastRev = garvarenRevision.Empty;

            // The handler is attached before Execute. The captured locals updatedIds and lastRev
            // are read only after Execute returns.
            SQLDirectReader sqlReader = new SQLDirectReader(ctx.SqlConnection, Query.ToString());

            sqlReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    // Overwritten on every row, so after the loop it holds the last row's
                    // timestamp and id. It relies on the first two columns of the query.
                    lastRev = new garvarenRevision(SqlDataResult.DataReader.GetDateTime(0), SqlDataResult.DataReader.GetString(1));
                    updatedIds.Add(SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_si_site")));

                    AddConfig(Message, "THEME", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("path")));
                    AddConfig(Message, "TITLE", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("title")));
                    AddConfig(Message, "DESCRIPTION", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("description")));
                    AddConfig(Message, "KEYWORDS", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("keywords")));
                    AddConfig(Message, "ESTORE_ID", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_magasin")));
                    AddConfig(Message, "ESTORE_MONEY_ID", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_monnaies")));
                    AddConfig(Message, "ESTORE_MONEY_SYMBOLE", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("symbole")));
                    AddConfig(Message, "PRODUCT_NEW", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("newproducts_days")));
                    AddConfig(Message, "STOCK_METHOD", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("stock_method")));
                    // closed is read as an integer and sent as its decimal text, so 1 becomes "1".
                    AddConfig(Message, "CLOSED", SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("closed")).ToString());
                    AddConfig(Message, "STOCK_DIFF", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("stock_differe")));
                    AddConfig(Message, "SITE_MAIL", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("contact_mail")));
                    AddConfig(Message, "EMPTY_PHOTO_ID", SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_photo")) ?? "0");

                    // Each flag is sent as "0" or "1". HANDLE_RESA is inverted and is "1" when
                    // DoNotBlockReservation is cleared. PAYMENT_BON and USERRATINGS follow their
                    // flag directly.
                    FlagsConfigSite siteFlags = (FlagsConfigSite)SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("flags"));
                    if ((siteFlags & FlagsConfigSite.DoNotBlockReservation) == 0)
                        AddConfig(Message, "HANDLE_RESA", "1");
                    else
                        AddConfig(Message, "HANDLE_RESA", "0");

                    // paiement par bon
                    if ((siteFlags & sydaZo.GestionCdes.Enums.FlagsConfigSite.PaiementBons) == 0)
                        AddConfig(Message, "PAYMENT_BON", "0");
                    else
                        AddConfig(Message, "PAYMENT_BON", "1");

                    // notes
                    AddConfig(Message, "USERRATINGS", ((siteFlags & FlagsConfigSite.RatingEnabled) == 0) ? "0" : "1");
                    // Inverted as well: this is "1" when RatingPostModeration is cleared and "0"
                    // when it is set.
                    AddConfig(Message, "USERRATINGSMODERATION", ((siteFlags & FlagsConfigSite.RatingPostModeration) == 0) ? "1" : "0");



                    // Payment settings are optional. Null or empty text writes nothing. Otherwise
                    // the XML is deserialized and the resulting object appends its own entries to
                    // the same Message, after the flag entries.
                    string paymentsConfig = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("payment_config"));
                    if (paymentsConfig != null && paymentsConfig != "")
                    {
                        GARVARENPaymentConfig paymentsConfigObject = SerializableXml<GARVARENPaymentConfig>.LoadFromXMLWithError(paymentsConfig);
                        paymentsConfigObject.CompleteConfig(Message);
                    }


                    // Starts from a default ConfigSite so that GOOGLE_A1 is still written when
                    // params is null or empty; non-empty XML replaces that default.
                    ConfigSite oConfigSite = new ConfigSite();
                    string configSiteParams = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("params"));
                    if (configSiteParams != null && configSiteParams != "")
                    {
                        oConfigSite = SerializableXml<ConfigSite>.LoadFromXMLWithError(configSiteParams);
                    }

                    AddConfig(Message, "GOOGLE_A1", oConfigSite.GoogleAnalytics);


                }
            };

            // Runs the read with the context's progress handler; the handler above is invoked
            // inside this call.
            sqlReader.Execute(ctx.ProgressTraitment);

            // The out list is assigned only once every row has been processed.
            UpdatedIds = updatedIds;
            return lastRev;
        }
    }
}
