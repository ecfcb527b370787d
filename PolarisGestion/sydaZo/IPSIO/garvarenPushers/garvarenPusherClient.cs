/*
 * Sets up a pusher for member rows under alias t. A join to familleclient supplies the store and
 * the main address, and only members with a non-empty mail are read. The delete detector is the
 * constant true, so no member row is ever reported as deleted.
 */
using LoadResources;
using System;
using System.Linq;
using System.Text;

namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherClient : garvarenPusher
  {
    protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
    {
      base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);
      // The fc.no_magasin and fc.no_adresses maps read from this alias, so they need this join.
      StringToComplete.Append(" LEFT JOIN familleclient AS fc ON (fc.no_familleclient = t.no_familleclient) ");
    }

    protected override bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
    {
      // The base returns true when it has already written a condition. Only then is " AND " needed
      // before this one.
      if (base.ComputeAdditionalGetDataWhere(StringToComplete, Config))
      {
        StringToComplete.Append(" AND ");
      }

      StringToComplete.Append("(t.mail <> '')");
      // Returning true tells a caller or subclass that a condition is now present.
      return true;
    }

    protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
    {
      // The flag is always true, so every member row counts as present and none is trashed.
      StringToComplete.Append("true");
    }

    public garvarenPusherClient()
            : base("client", "membre", "t", 100, LoadPack.PseudoTranslate("Clients"))
    {
      // Birthdate is built only when the day is 1 to 31, the month 1 to 12 and the year after
      // 1900, and is NULL otherwise. Newsletter keeps bit 0 of t.flag.
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_client", "t.no_membre"),
        garvarenPusherMap.Create("t.mail"),
        garvarenPusherMap.Create("mdp", "t.motdepasse"),
        garvarenPusherMap.Create("titre", "t.ident"),
        garvarenPusherMap.Create("t.nom"),
        garvarenPusherMap.Create("t.prenom"),
        garvarenPusherMap.Create("fc.no_magasin"),
        garvarenPusherMap.Create("phone", "t.tel1"),
        garvarenPusherMap.Create("birthdate", "CASE WHEN jj1 > 0 AND jj1 <= 31 AND mm1 > 0 AND mm1 <= 12 AND aa1 > 1900 THEN ConvertToDate(aa1 || '-' || mm1 || '-' || jj1)::DATE ELSE NULL END"),
        garvarenPusherMap.Create("crit1"),
        garvarenPusherMap.Create("crit2"),
        garvarenPusherMap.Create("crit3"),
        garvarenPusherMap.Create("no_adresse_principale", "fc.no_adresses"),
        garvarenPusherMap.Create("newsletter", "t.flag&1"),
        garvarenPusherMap.Create("quarantaine", "t.quarantaine")
      };

    }
  }
}
