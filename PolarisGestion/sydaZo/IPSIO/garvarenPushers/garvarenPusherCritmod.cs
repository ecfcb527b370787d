/*
 * Publishes product variants from critmod together with their per-site texts from the si join. It
 * sends up to 100 rows per batch. Each map entry names an exposed field and one or more source
 * expressions. The extra joins bring in the four level tables and the model, which the label
 * expression, the flags expression and DeleteDetector all refer to.
 */
using System;
using System.Text;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    [Obsolete]
    internal class garvarenPusherCritmod : garvarenPusherSiTable
    {
        public garvarenPusherCritmod() : base("critmod", "critmod", "t", 100, LoadResources.LoadPack.PseudoTranslate("Déclinaisons des produits"))
        {
            // libelle is given several source expressions in order; the last one joins the four
            // level labels with spaces through ADDSTR. flags ORs 1 into si.flags when the model's
            // type, masked with TypeModeles.Mask, equals Service. For example, si.flags 4 on a
            // service model gives 5.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_critmod"),
                garvarenPusher.garvarenPusherMap.Create("t.no_modele"),
                garvarenPusher.garvarenPusherMap.Create("t.no_collection"),
                garvarenPusher.garvarenPusherMap.Create("t.no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau1"),
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau2"),
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau3"),
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau4"),
                garvarenPusher.garvarenPusherMap.Create("si.summary"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle", "ADDSTR(niveau1.libelle, ' ', ADDSTR(niveau2.libelle, ' ', ADDSTR(niveau3.libelle, ' ', niveau4.libelle)))"),
                garvarenPusher.garvarenPusherMap.Create("si.description"),
                garvarenPusher.garvarenPusherMap.Create("si.date_first_publish"),
                garvarenPusher.garvarenPusherMap.Create("si.new_until"),
                garvarenPusher.garvarenPusherMap.Create("flags" , string.Format("si.flags | CASE WHEN (m.flag & {0} = {1}) THEN 1 ELSE 0 END", (int)TypeModeles.Mask, (int)TypeModeles.Service))
            };
        }

        /// <summary>
        /// A row counts as live only when neither the model nor the variant is quarantined and the
        /// site text is published. This needs m from the joins below and si from the base join.
        /// </summary>
        protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
        {
            StringToComplete.Append("(m.quarantaine = 0 AND t.quarantaine = 0 AND si.published > 0)");
        }

        protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
        {
            base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
            // Appended after the base si join. The m alias defined here is the one that flags and
            // DeleteDetector use.
            StringToComplete.Append(" LEFT JOIN niveau1 USING (no_niveau1) LEFT JOIN niveau2 USING (no_niveau2) LEFT JOIN niveau3 USING (no_niveau3) LEFT JOIN niveau4 USING (no_niveau4) LEFT JOIN modele m USING (no_modele)");
        }

        /// <summary>
        /// Keeps the base behaviour unchanged.
        /// </summary>
        protected override void OnBeforeDataQuery()
        {
            base.OnBeforeDataQuery();
        }
    }
}
