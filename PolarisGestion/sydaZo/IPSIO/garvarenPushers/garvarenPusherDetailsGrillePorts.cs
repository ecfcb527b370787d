/*
 * Pushes shipping-fee detail rows for the configured site. Each detail is joined through its fee
 * grid to the grid's carrier, and rows are kept only when the carrier belongs to Config.NoSiSite.
 * A row counts as present only while the detail, the grid and the carrier are all out of
 * quarantine.
 */
using System;
using System.Linq;
using System.Text;
using LoadResources;

namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherDetailsGrillePorts : garvarenPusher
  {
    public garvarenPusherDetailsGrillePorts()
      : base("detailgrilleports", "si_det_fports", "t", 100, LoadPack.PseudoTranslate("Détails des frais de port"))
    {
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_detailgrilleports", "t.no_si_det_fports"),
        garvarenPusherMap.Create("no_grilleports", "t.no_si_grille_fports"),        
        garvarenPusherMap.Create("t.valeurpalier"),
        garvarenPusherMap.Create("t.montantfrais")
      };
    }

    protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
    {
      base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
      // The grid join must come before the carrier join, because the carrier is reached through
      // gfp.no_si_transporteur.
      StringToComplete.Append("LEFT JOIN si_grille_fports AS gfp ON (gfp.no_si_grille_fports = t.no_si_grille_fports) ");
      StringToComplete.Append("LEFT JOIN si_transporteur AS tr ON (tr.no_si_transporteur = gfp.no_si_transporteur) ");
    }

    protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
    {
      if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config))
      {
        StringToComplete.Append(" AND ");
      }

      // The site number is appended as a bare value into the SQL text.
      StringToComplete.Append("tr.no_si_site = ");
      StringToComplete.Append(Config.NoSiSite);
      return true;
    }

    protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
    {
      // Quarantining a carrier or a grid makes every detail under it fail this test, even when the
      // detail row itself is not quarantined.
      StringToComplete.Append("(tr.quarantaine = 0 AND gfp.quarantaine = 0 AND t.quarantaine = 0)");
    }
  }
}
