/*
 * Tracks whether a site needs scanning, builds encoded XML push messages, and defines table
 * pushers that each extend garvarenPusher with SQL joins, filters, a delete condition and an
 * output field map. PushMessage pipes text through an optional GZip stage, an optional AES stage
 * and a Base64 stage into memory, and Encode turns that into the final string. Each pusher passes
 * its export name, table and alias "t" to the base constructor and overrides hooks that append SQL
 * fragments to a shared StringBuilder. The order, payment, parcel and parcel-detail pushers all
 * share the order filter built by garvarenPusherOrder.CompleteAdditionalGetDataWhereForOrder.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;
using RepCommon;
using System.Data.SqlClient;
using InfosReaders;
using RepGestionSQL;
using System.Data.Odbc;
using RepGestionBase;
using System.Globalization;
using TemplateObjet;
using IOLicence;
using RepMetier;
using System.Data;
using ralrifen_Clients;
using ralrifen_Ventes;

namespace sydaZo.IPSIO
{
    /// <summary>
    /// Holds a site's scan state as two tick counters: a scan is due whenever the requested tick
    /// differs from the tick last completed.
    /// </summary>
    public class garvarenSiteStatus
    {
        /// <summary>
        /// Starts at 1 while TicksDone starts at 0, so a new status reports NeedScan as true before
        /// any Invalidate call.
        /// </summary>
        public long TicksToDo = 1;
        /// <summary>
        /// Must be set by the scanning code to the TicksToDo value it handled; NeedScan stays true
        /// until the two match.
        /// </summary>
        public long TicksDone = 0;

        /// <summary>
        /// True whenever the counters differ, not only when TicksToDo is greater, so any mismatch
        /// triggers a scan.
        /// </summary>
        public bool NeedScan { get { return TicksToDo != TicksDone; } }

        /// <summary>
        /// Stamps the current local time in ticks, which makes NeedScan true again until TicksDone
        /// catches up.
        /// </summary>
        public void Invalidate()
        { this.TicksToDo = System.DateTime.Now.Ticks; }

        /// <summary>
        /// Starts as garvarenRevision.Empty until something assigns a real revision.
        /// </summary>
        public garvarenRevision siteRevision = garvarenRevision.Empty;
    }
    #region ProductSync
    [Obsolete]
    public class PushMessage
    {
        /// <summary>
        /// Receives the Base64 output at the end of the stream chain; Encode reads it only after
        /// the writer has been closed.
        /// </summary>
        private MemoryStream _BinaryData;
        /// <summary>
        /// Top of the stream chain; everything written here passes through the GZip and AES stages
        /// that Opt enabled, then through Base64.
        /// </summary>
        private StreamWriter _StringData;
        /// <summary>
        /// Revision whose &lt;revision&gt; element is currently open; only meaningful once
        /// _HasChangedRevision is true.
        /// </summary>
        private garvarenRevision _CurrentRevision = garvarenRevision.Empty;
        /// <summary>
        /// False until the first &lt;revision&gt; element is written; it decides whether a closing
        /// &lt;/revision&gt; is needed before a new one opens.
        /// </summary>
        private bool _HasChangedRevision = false;
        /// <summary>
        /// Counts only the characters given to Append, not the XML wrapper tags and not the encoded
        /// size.
        /// </summary>
        private int _ContentLength = 0;
        /// <summary>
        /// Cached output of Encode; null until the first Encode call, after which the stream chain
        /// is closed.
        /// </summary>
        private string _EndResult = null;
        /// <summary>
        /// Bit 0x01 enables GZip and bit 0x02 enables AES; the constructor clears 0x02 when the
        /// site has no AES provider, so the field reflects the stages actually used.
        /// </summary>
        public readonly int Opt;

        public garvarenRevision CurrentRevision { get { return _CurrentRevision; } }
        public int ContentLength { get { return _ContentLength; } }
        /// <summary>
        /// Length of the encoded string, or 0 while Encode has not yet run.
        /// </summary>
        public int TransportLength { get { if (_EndResult != null) return _EndResult.Length; return 0; } }

        /// <summary>
        /// Builds the chain inside out, so written text is compressed first, then encrypted, then
        /// Base64-encoded. For example, Opt 0x03 with no AES provider becomes 0x01 and gives GZip
        /// then Base64 only.
        /// </summary>
        public PushMessage(garvarenSite Site, int Opt)
        {
            this.Opt = Opt;
            _BinaryData = new MemoryStream();
            // The Base64 stage is always present, so the final bytes are ASCII and decode cleanly
            // as UTF-8 in Encode.
            Stream TransformStream = new CryptoStream(_BinaryData, new ToBase64Transform(), CryptoStreamMode.Write);
            if ((this.Opt & 0x02) == 0x02)
            {
                // Wraps the Base64 stream, so the encrypted bytes are what get Base64-encoded.
                if (Site.AESProvider != null) TransformStream = new CryptoStream(TransformStream, Site.AESProvider.CreateEncryptor(), CryptoStreamMode.Write);
                else this.Opt &= ~0x02;
            }
            if ((this.Opt & 0x01) == 0x01)
                TransformStream = new GZipStream(TransformStream, CompressionMode.Compress);
            _StringData = new StreamWriter(TransformStream);
            // Opens the root element at once; Encode writes the matching closing tags.
            _StringData.Write("<revisions>");
        }

        /// <summary>
        /// Closes the open revision element and opens a new one when the revision differs or when
        /// none has been opened yet. Calling it again with an equal revision writes nothing, so
        /// consecutive entries for one revision share one element.
        /// </summary>
        public void ChangeRevision(garvarenRevision NewRevision)
        {
            // The _HasChangedRevision test makes the first call always write, even when
            // NewRevision equals the initial Empty value.
            if (_CurrentRevision.CompareTo(NewRevision) != 0 || _HasChangedRevision == false)
            {
                if (_HasChangedRevision == true) _StringData.Write("</revision>");
                _CurrentRevision = NewRevision;
                _StringData.Write(string.Format("<revision id=\"{0}\">", _CurrentRevision.Tag));
                _HasChangedRevision = true;
            }
        }

        /// <summary>
        /// Picks the options from the table name: "photo" gets 0 (Base64 only), the listed order,
        /// customer, address, voucher, payment and parcel tables get 0x03 (compressed and, when
        /// possible, encrypted), and any other table gets 0x01 (compressed only).
        /// </summary>
        public static PushMessage AutoCreate(garvarenSite Site, string Table)
        {
            switch (Table)
            {
                case "photo": return new PushMessage(Site, 0);
                case "si_site":
                case "membre":
                case "adresses":
                case "bon":
                case "si_modreg":
                case "si_colis":
                case "si_colisdet":
                case "si_entcdecli":
                case "si_detcdecli": return new PushMessage(Site, 0x03);
                default: return new PushMessage(Site, 0x01);
            }
        }

        /// <summary>
        /// Adds raw text inside the current revision element, opening an Empty revision first if
        /// none is open. Must not be called after Encode, because the writer is then closed.
        /// </summary>
        public void Append(string Txt)
        {
            if (_HasChangedRevision == false) ChangeRevision(garvarenRevision.Empty);
            _ContentLength += Txt.Length;
            _StringData.Write(Txt);
        }

        /// <summary>
        /// Same as the string overload for a StringBuilder; the length counted is the builder's
        /// character count.
        /// </summary>
        public void Append(StringBuilder Txt)
        {
            if (_HasChangedRevision == false) ChangeRevision(garvarenRevision.Empty);
            _ContentLength += Txt.Length;
            _StringData.Write(Txt);
        }

        /// <summary>
        /// First call closes the XML and the writer; closing flushes GZip, finishes the encryptor's
        /// final block and Base64 padding, then reads the memory buffer. Later calls return the
        /// cached string without writing again.
        /// </summary>
        public string Encode()
        {
            if (_EndResult == null)
            {
                _StringData.Write("</revision></revisions>");
                // Closing rather than flushing is needed so the compression and encryption stages
                // emit their final bytes; ToArray still works on the closed MemoryStream.
                _StringData.Close();
                _EndResult = System.Text.Encoding.UTF8.GetString(_BinaryData.ToArray());
            }
            return _EndResult;
        }
    }
    #endregion

    #region Iofs
    namespace garvarenPushers
    {
        [Obsolete]
        class garvarenPusherTypeCarteClient : garvarenPusher
        {
            /// <summary>
            /// Adds the paramobject column to the selected fields so OnCompletePushEntityMessage
            /// can read it by name.
            /// </summary>
            protected override string SqlFieldsAddOn { get { return "paramobject"; } }

            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                // Links card types to stores so the WHERE clause can keep only types offered by
                // Config.NoMagasin.
                StringToComplete.Append(" LEFT JOIN cartemagasin AS cm ON (cm.no_typecarte = t.no_typecarte) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                // The base returns true when it already wrote a condition, so " AND " goes in only
                // then; returning true tells callers this method wrote one too.
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                StringToComplete.AppendFormat("(cm.no_magasin = {0})", Config.NoMagasin);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // Appends the boolean SQL expression the base takes from DeleteDetector; here only
                // rows with quarantaine = 0 satisfy it.
                StringToComplete.Append("(t.quarantaine = 0)");
            }

            public garvarenPusherTypeCarteClient()
                : base("type_carte_fidelite", "typecarte", "t", 100, LoadResources.LoadPack.PseudoTranslate("Types de cartes de fidélité"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_type_carte_fidelite", new string[] { "t.no_typecarte" }),
                    garvarenPusherMap.Create("t.libelle"),
                };
            }

            /// <summary>
            /// Adds force_remise and p_remise to each card type's message. When paramobject yields
            /// no options or its OptionCarte is not a TRemise, the defaults False and 0 are
            /// written.
            /// </summary>
            protected override void OnCompletePushEntityMessage(ProgressTraitment PushPreparationTraitment, StringBuilder Message, garvarenSite Config, SQLReaderResult sqlDataResult)
            {
                decimal remise = 0;
                bool fR = false;

                SerialiseurOption opt = SerializableXml<SerialiseurOption>.LoadFromXML(sqlDataResult.DataReader.GetString(sqlDataResult.DataReader.GetOrdinal("paramobject")));

                if (opt != null)
                {
                    TRemise r = (opt.OptionCarte as TRemise);
                    if (r != null)
                    {
                        // The stored default percentage is divided by 100 to get the exported
                        // rate.
                        remise = r.PourcentageDefaut / 100;
                        fR = r.ForcerPourcentageDefaut;
                    }
                }

                // The bool is formatted with its ToString, so it is written as "True" or "False".
                Message.AppendFormat("<{0}>{1}</{0}>", "force_remise", fR);
                // Invariant culture keeps a dot as the decimal separator whatever the machine's
                // locale.
                Message.AppendFormat("<{0}>{1}</{0}>", "p_remise", remise.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Obsolete]
        class garvarenPusherCarteClient : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = t.no_membre) ");
                StringToComplete.Append(" LEFT JOIN cartemagasin AS cm ON (cm.no_typecarte = t.no_typecarte) ");
                StringToComplete.Append(" LEFT JOIN codecarte AS cc ON (cc.no_carte = t.no_carte) ");
                StringToComplete.Append(" LEFT JOIN typecarte AS tc ON (tc.no_typecarte = t.no_typecarte) ");
                // The barcode comes from code through codecarte, so the card's code is reached in
                // two steps.
                StringToComplete.Append(" LEFT JOIN code AS ean ON (ean.no_code = cc.no_code) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                // Although membre is LEFT JOINed, m.mail <> '' is not true for a NULL mail, so
                // cards with no member or an empty mail are left out; card types in quarantine are
                // also left out.
                StringToComplete.AppendFormat("(cm.no_magasin = {0} AND m.mail <> '' AND tc.quarantaine = 0)", Config.NoMagasin);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                StringToComplete.Append("(t.quarantaine = 0)");
            }

            public garvarenPusherCarteClient()
                : base("carte_fidelite", "carte", "t", 100, LoadResources.LoadPack.PseudoTranslate("Cartes de fidélité"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_carte_fidelite", new string[] { "t.no_carte" }),
                    garvarenPusherMap.Create("no_client", new string[] { "t.no_membre" }),
                    garvarenPusherMap.Create("no_type_carte_fidelite", new string[] { "t.no_typecarte" }),
                    garvarenPusherMap.Create("date_validite", new string[] { "t.date_validite" }),
                    garvarenPusherMap.Create("date_passage", new string[] { "t.date_passage" }),
                    garvarenPusherMap.Create("total_passage", new string[] { "t.total_passage" }),
                    garvarenPusherMap.Create("total_article", new string[] { "t.total_article" }),
                    garvarenPusherMap.Create("p_remise", new string[] { "t.p_rem / 100.0" }),
                    garvarenPusherMap.Create("code", new string[] { "ean.code" })
                };
            }
        }

        [Obsolete]
        class garvarenPusherArtMag : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN si_critmod AS sic ON (sic.no_critmod = t.no_critmod) ");
                StringToComplete.Append(" LEFT JOIN critmod AS c ON (c.no_critmod = t.no_critmod) ");
                StringToComplete.Append(" LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                // NoSiSite is quoted here while other pushers write it unquoted; NoMagasins is
                // inserted into an IN list as given.
                StringToComplete.AppendFormat("sic.no_si_site = '{0}' AND sic.published > 0 AND c.quarantaine = 0 AND m.quarantaine = 0 AND t.no_magasin IN ({1})", Config.NoSiSite, Config.NoMagasins);
                return true;
            }

            protected override void OnBeforeDataQuery()
            {
                base.OnBeforeDataQuery();
            }

            public garvarenPusherArtMag()
                : base("artmag", "article", "t", 500, LoadResources.LoadPack.PseudoTranslate("Articles par magasin"))
            {
                // Turns off the base PerformKeepOnly behavior for this pusher.
                PerformKeepOnly = false;
                // Declares that alias sic refers to the si_critmod table for the base class's
                // dependency handling.
                _Dependencies = new Dependency[]
                {
                    new garvarenPusher.Dependency("sic", "si_critmod")
                };
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_artmag", new string[] { "t.no_article" }),
                    garvarenPusherMap.Create("t.no_critmod"),
                    garvarenPusherMap.Create("t.no_libtaille"),
                    garvarenPusherMap.Create("t.no_magasin"),
                    garvarenPusherMap.Create("stock", new string[] { "t.stock - t.qrev" }),
                    garvarenPusherMap.Create("pvttc", new string[] { "t.pva" })
                };
            }
        }

        [Obsolete]
        class garvarenPusherUserRating : garvarenPusher
        {
            public garvarenPusherUserRating() : base("userrating", "si_userrating", "t", 100, LoadResources.LoadPack.PseudoTranslate("Avis et commentaires clients"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_userrating", new string[] { "t.no_si_userrating" }),
                    garvarenPusherMap.Create("t.no_modele"),
                    garvarenPusherMap.Create("no_client", new string[] { "t.no_membre" }),
                    garvarenPusherMap.Create("t.date_rating"),
                    garvarenPusherMap.Create("t.rate"),
                    garvarenPusherMap.Create("t.libelle"),
                    garvarenPusherMap.Create("t.avis"),
                    garvarenPusherMap.Create("shown", new string[] { "(t.published > 0) AND (t.quarantaine = 0)" }),
                };
            }

            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = t.no_membre) ");
            }
            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                StringToComplete.Append("t.no_si_site = ");
                StringToComplete.Append(Config.NoSiSite);
                // As with the card pusher, this excludes reviews whose member row is missing or
                // has an empty mail.
                StringToComplete.Append(" AND m.mail <> ''");
                return true;
            }
        }
        #region Redirection permanente
        /// <summary>
        /// Pusher redirection permanente
        /// </summary>
        [Obsolete]
        class garvarenPusherSiAliasRedirection : garvarenPusher
        {
            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                StringToComplete.Append("(t.quarantaine = 0)");
            }

            public garvarenPusherSiAliasRedirection() : base("aliasredirection", "si_alias_redirection", "t", 100, LoadResources.LoadPack.PseudoTranslate("Redirections permanentes"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_aliasredirection", new string[] { "t.no_si_alias_redirection" }),
                    garvarenPusherMap.Create("t.url_source"),
                    garvarenPusherMap.Create("t.url_destination"),
                    garvarenPusherMap.Create("t.date_redirection"),
                };
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                // The column is left unqualified here while other pushers prefix it with the
                // alias.
                StringToComplete.Append("no_si_site = " + Config.NoSiSite);
                return true;
            }
        }
        #endregion

        #region REGLEMENT

        [Obsolete]
        class garvarenPusherReglement : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN si_entcdecli AS c ON (c.no_si_entcdecli = t.no_si_entcdecli) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = c.no_membre) ");
                StringToComplete.Append(" LEFT JOIN reglement AS r ON (r.no_reglement = t.no_reglement) ");
                StringToComplete.Append(" LEFT JOIN bon AS b ON (b.no_bon = t.no_bon) ");
                StringToComplete.Append(" LEFT JOIN code AS cd ON (cd.no_code = b.no_code) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                // Reuses the order filter with alias c for the order and m for the member joined
                // above.
                garvarenPusherOrder.CompleteAdditionalGetDataWhereForOrder("c", "m", StringToComplete, Config);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                StringToComplete.Append("(t.quarantaine = 0)");
            }

            public garvarenPusherReglement()
                : base("reglement", "si_modreg", "t", 500, LoadResources.LoadPack.PseudoTranslate("Règlements"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_reglement", new string[] { "t.no_si_modreg" }),
                    garvarenPusherMap.Create("no_ext_orderhead", new string[] { "t.no_si_entcdecli" }),
                    garvarenPusherMap.Create("amount", new string[] { "t.rg" }),
                    garvarenPusherMap.Create("t.date_reg"),
                    garvarenPusherMap.Create("type_reg", new string[] { "r.type_reg" }),
                    garvarenPusherMap.Create("transaction_id", new string[] { "CASE WHEN t.no_bon IS NOT NULL THEN COALESCE(cd.code, '') ELSE t.transacid END" }),
                };
            }
        }

        #endregion

        #region ORDERDETAIL

        [Obsolete]
        class garvarenPusherOrderDetail : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN si_ligcdecli AS l ON (l.no_si_ligcdecli = t.no_si_ligcdecli) ");
                StringToComplete.Append(" LEFT JOIN si_entcdecli AS c ON (c.no_si_entcdecli = l.no_si_entcdecli) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = c.no_membre) ");
                StringToComplete.Append(" LEFT JOIN article AS a ON (a.no_article = t.no_article) ");
                StringToComplete.Append(" LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille) ");
                StringToComplete.Append(" LEFT JOIN critmod AS ac ON (ac.no_critmod = a.no_critmod) ");
                StringToComplete.Append(" LEFT JOIN modele AS am ON (am.no_modele = ac.no_modele) ");

                // The site condition sits in the ON clause, so details stay in the result with
                // NULL site columns when the model has no row for this site.
                StringToComplete.Append(" LEFT JOIN si_critmod AS si_ac ON (si_ac.no_critmod = ac.no_critmod AND si_ac.no_si_site = ");
                StringToComplete.Append(Config.NoSiSite);
                StringToComplete.Append(") LEFT JOIN si_modele AS si_am ON (si_am.no_modele = am.no_modele AND si_am.no_si_site = ");
                StringToComplete.Append(Config.NoSiSite);
                StringToComplete.Append(") ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                garvarenPusherOrder.CompleteAdditionalGetDataWhereForOrder("c", "m", StringToComplete, Config);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // The condition looks at the order's quarantine flag, not the detail row's.
                StringToComplete.Append("(c.quarantaine = 0)");
            }

            public garvarenPusherOrderDetail()
                : base("orderdetail", "si_detcdecli", "t", 10, LoadResources.LoadPack.PseudoTranslate("Détails des commandes clients"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_ext_orderdetail", new string[] { "(c.no_si_entcdecli || '-' || a.no_critmod || '-' || a.no_libtaille)" }),
                    garvarenPusherMap.Create("no_ext_orderhead", new string[] { "c.no_si_entcdecli" }),
                    garvarenPusherMap.Create("no_critmod", new string[] { "a.no_critmod" }),
                    garvarenPusherMap.Create("no_libtaille", new string[] { "a.no_libtaille" }),
                    garvarenPusherMap.Create("libelle", new string[] { "UPPER(am.code_modele) || ' ' || UPPER(lt.libelle)" }),
                    garvarenPusherMap.Create("pvuht", new string[] { "SDIV(t.pvuttc, t.taxe1)" }),
                    garvarenPusherMap.Create("t.pvuttc"),
                    garvarenPusherMap.Create("t.pvuttc_normal"),
                    garvarenPusherMap.Create("t.qte_cde"),
                    garvarenPusherMap.Create("t.qte_exp"),
                    garvarenPusherMap.Create("t.qte_annul")
                };
            }
        }

        #endregion

        #region ORDER

        [Obsolete]
        class garvarenPusherOrder : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN si_entcde_adr_liv AS al ON (al.no_si_entcde_adr_liv = t.no_si_entcde_adr_liv) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = t.no_membre) ");
            }

            /// <summary>
            /// Keeps orders with a code_ent, typecommande 0 or 1, an order year no earlier than the
            /// current year minus two, and the given site; the client must exist and have a
            /// non-empty mail. Callers pass their own aliases and must have joined both tables.
            /// </summary>
            public static void CompleteAdditionalGetDataWhereForOrder(string OrderAlias, string ClientAlias, StringBuilder StringToComplete, garvarenSite Config)
            {
                // The year bound is computed from the local clock each time the query is built, so
                // the window moves forward at each new year.
                StringToComplete.AppendFormat("({0}.code_ent IS NOT NULL) AND {0}.typecommande IN (0, 1) AND {0}.date_cde_year >= {1} AND {0}.no_si_site = {2}",
                    OrderAlias, DateTime.Now.Year - 2, Config.NoSiSite);
                StringToComplete.AppendFormat(" AND ({0}.no_membre IS NOT NULL AND {0}.mail <> '')", ClientAlias);
            }
            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                CompleteAdditionalGetDataWhereForOrder("t", "m", StringToComplete, Config);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // A constant true, so every row passes this condition.
                StringToComplete.Append("true");
            }

            public garvarenPusherOrder()
                : base("orderhead", "si_entcdecli", "t", 10, LoadResources.LoadPack.PseudoTranslate("Commandes clients"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_ext_orderhead", new string[] { "t.no_si_entcdecli" }),
                    garvarenPusherMap.Create("t.code_ent"),
                    garvarenPusherMap.Create("code", new string[] { "t.typecommande::VARCHAR || SUBSTRING(EXTRACT(YEAR FROM t.date_cde)::VARCHAR, 3, 2) || LPAD((t.code_ent&16383)::VARCHAR, 4, '0') || LPAD((t.code_ent >> 14)::VARCHAR, 6, '0')" }),
                    garvarenPusherMap.Create("remise_ttc", new string[] { "remise_client" }),
                    garvarenPusherMap.Create("fdp_ttc", new string[] { "t.frais_de_port" }),
                    garvarenPusherMap.Create("t.date_annulation"),
                    garvarenPusherMap.Create("t.etat"),
                    garvarenPusherMap.Create("t.date_cde"),
                    garvarenPusherMap.Create("no_adresse_livraison", new string[] { "al.no_adresses" }),
                    garvarenPusherMap.Create("no_adresse_facturation", new string[] { "t.no_adresses" }),
                    garvarenPusherMap.Create("no_client", new string[] { "t.no_membre" }),
                    garvarenPusherMap.Create("no_transporteur", new string[] { "t.no_si_transporteur" }),
                    garvarenPusherMap.Create("t.texte")
                };
            }
        }

        #endregion

        #region COLIS DETAIL

        [Obsolete]
        class garvarenPusherColisDetail : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                // Reaches the order through the order detail and order line tables, since the
                // parcel detail carries only the detail id.
                StringToComplete.Append(" LEFT JOIN si_colis AS cl ON (cl.no_si_colis = t.no_si_colis) ");
                StringToComplete.Append(" LEFT JOIN si_detcdecli AS dcc ON (dcc.no_si_detcdecli = t.no_si_detcdecli) ");
                StringToComplete.Append(" LEFT JOIN si_ligcdecli AS lc ON (lc.no_si_ligcdecli = dcc.no_si_ligcdecli) ");
                StringToComplete.Append(" LEFT JOIN si_entcdecli AS c ON (c.no_si_entcdecli = lc.no_si_entcdecli) ");
                StringToComplete.Append(" LEFT JOIN article AS a ON (a.no_article = dcc.no_article) ");
                StringToComplete.Append(" LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = c.no_membre) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                garvarenPusherOrder.CompleteAdditionalGetDataWhereForOrder("c", "m", StringToComplete, Config);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // Rows satisfy this only when order and parcel are not in quarantine, the order
                // type is 0 and a positive quantity was delivered.
                StringToComplete.Append("(c.quarantaine = 0 AND cl.quarantaine = 0 AND c.typecommande = 0 AND t.qte_liv > 0)");
            }

            public garvarenPusherColisDetail() : base("colisdetail", "si_colisdet", "t", 500, LoadResources.LoadPack.PseudoTranslate("Détails des colis"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_colisdetail", new string[] { "t.no_si_colisdet" }),
					garvarenPusherMap.Create("no_colis", new string[] { "t.no_si_colis" }),
                    garvarenPusherMap.Create("no_ext_orderdetail", new string[] { "(c.no_si_entcdecli || '-' || a.no_critmod || '-' || a.no_libtaille)" }),
					garvarenPusherMap.Create("t.qte_liv"),
                };
            }

        }

        #endregion

        #region COLIS HEAD

        [Obsolete]
        class garvarenPusherColis : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN si_entcdecli AS c ON (c.no_si_entcdecli = t.no_si_entcdecli) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = c.no_membre) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                garvarenPusherOrder.CompleteAdditionalGetDataWhereForOrder("c", "m", StringToComplete, Config);
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // Both the parcel and its order must be out of quarantine.
                StringToComplete.Append("(t.quarantaine = 0 AND c.quarantaine = 0)");
            }

            public garvarenPusherColis()
                : base("colis", "si_colis", "t", 500, LoadResources.LoadPack.PseudoTranslate("Colis"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("no_colis", new string[] { "t.no_si_colis" }),
					garvarenPusherMap.Create("no_ext_orderhead", new string[] { "c.no_si_entcdecli" }),
					garvarenPusherMap.Create("no_adresse", new string[] { "t.no_adresses" }),
					garvarenPusherMap.Create("t.id_colis"),
					garvarenPusherMap.Create("t.date_envoi"),
					garvarenPusherMap.Create("t.date_recu"),
					garvarenPusherMap.Create("no_transporteur", new string[] { "t.no_si_transporteur" }),
                };
            }

        }

        #endregion

        #region BON D'ACHAT

        [Obsolete]
        class garvarenPusherBon : garvarenPusher
        {
            protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
            {
                base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
                StringToComplete.Append(" LEFT JOIN code AS c ON (c.no_code = t.no_code) ");
                StringToComplete.Append(" LEFT JOIN membre AS m ON (m.no_membre = t.no_membre) ");
            }

            protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
            {
                if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config)) StringToComplete.Append(" AND ");
                // Keeps vouchers with no member or a member with a mail, that carry either a
                // positive amount in the site currency or a positive percentage, and whose type is
                // 0, 1 or 2 as built by GenerationIN.
                StringToComplete.AppendFormat("(m.mail <> '' OR t.no_membre IS NULL) AND ((t.montant > 0 AND t.no_monnaies = {0}) OR (t.pourcentage IS NOT NULL AND t.pourcentage > 0)) AND t.type_bon IN ({1})",
                    Config.NoMonnaie, StringSQL.GenerationIN(new int[] { 2, 1, 0 }));
                return true;
            }

            protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
            {
                // A voucher satisfies this only when it is out of quarantine, n_retour is below 1,
                // and it has no end date or the end date is today or later.
                StringToComplete.Append("(t.quarantaine = 0 AND t.n_retour < 1 AND (t.date_validite IS NULL OR t.date_validite >= CURRENT_DATE))");
            }

            public garvarenPusherBon()
                : base("bon", "bon", "t", 500, LoadResources.LoadPack.PseudoTranslate("Bons d'avoirs, achats, cadeaux"))
            {
                _Maps = new garvarenPusherMap[] 
                {
                    garvarenPusherMap.Create("t.no_bon"),
                    garvarenPusherMap.Create("c.code"),
                    garvarenPusherMap.Create("no_client", new string[] { "t.no_membre" }),
                    garvarenPusherMap.Create("t.date_emis"),
                    garvarenPusherMap.Create("t.montant"),
                    garvarenPusherMap.Create("t.pourcentage"),
                    garvarenPusherMap.Create("t.type_bon"),
                    garvarenPusherMap.Create("t.libelle"),
                    garvarenPusherMap.Create("t.flag"),
                    garvarenPusherMap.Create("t.date_validite"),
                };
            }
        }
        #endregion
    }
    #endregion
}
