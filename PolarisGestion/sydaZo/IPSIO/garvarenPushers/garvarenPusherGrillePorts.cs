/*
 * Pushes shipping-fee grids for the configured site. Each grid is joined to its carrier, and only
 * grids whose carrier belongs to Config.NoSiSite are read. A grid counts as present only while
 * both it and its carrier are out of quarantine.
 */
using LoadResources;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace sydaZo.IPSIO.garvarenPushers
{
    [Obsolete]
    class garvarenPusherGrillePorts : garvarenPusher
    {
        public garvarenPusherGrillePorts()
          : base("grilleports", "si_grille_fports", "t", 100, LoadPack.PseudoTranslate("Grilles de frais de port"))
        {
            this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_grilleports", "t.no_si_grille_fports"),
        garvarenPusherMap.Create("t.no_pays"),
        garvarenPusherMap.Create("no_transporteur", "t.no_si_transporteur"),
        garvarenPusherMap.Create("t.typepalier")
      };
        }

        protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
        {
            base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
            // This join supplies tr for the site filter and for the quarantine test in
            // DeleteDetector.
            StringToComplete.Append("LEFT JOIN si_transporteur AS tr ON (tr.no_si_transporteur = t.no_si_transporteur) ");
        }

        protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
        {
            // " AND " is added only when the base has already written a condition.
            if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config))
            {
                StringToComplete.Append(" AND ");
            }

            // A grid with no carrier gets a NULL tr.no_si_site and fails this comparison, so it is
            // left out.
            StringToComplete.Append("tr.no_si_site = ");
            StringToComplete.Append(Config.NoSiSite);
            return true;
        }

        protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
        {
            // A grid is reported as removed when either it or its carrier is quarantined.
            StringToComplete.Append("(tr.quarantaine = 0 AND t.quarantaine = 0)");
        }
    }
}
