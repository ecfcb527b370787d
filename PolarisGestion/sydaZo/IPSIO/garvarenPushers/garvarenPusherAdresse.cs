/*
 * Builds the SQL that reads addresses for pushing, as a UNION of two SELECTs with the same column
 * layout. The first SELECT takes address rows owned by a member whose mail is not empty, and flags
 * them as not default. The second takes members whose family-client address has no owning member,
 * and flags that address as default. ID queries keep a literal {0} placeholder in each half. REV
 * queries add the last-modified condition, then order and limit the combined result.
 */
using LoadResources;
using System;
using System.Linq;
using System.Text;

namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherAdresse : garvarenPusher
  {
    public garvarenPusherAdresse()
      : base("adresse", "adresses", "t", 100, LoadPack.PseudoTranslate("Adresses"))
    {
      // The order of these maps is the order of the columns after sort_t, sort_a and del in both
      // SELECTs, so the two halves of the UNION line up.
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_adresse", "t.no_adresses"),
        garvarenPusherMap.Create("no_client", "t.no_membre"),
        garvarenPusherMap.Create("isdefault", "false"),
        garvarenPusherMap.Create("t.libelle"),
        garvarenPusherMap.Create("nom", "t.raisonsociale"),
        garvarenPusherMap.Create("t.adresse1"),
        garvarenPusherMap.Create("t.adresse2"),
        garvarenPusherMap.Create("t.adresse3"),
        garvarenPusherMap.Create("cp", "t.code_postal"),
        garvarenPusherMap.Create("t.ville"),
        garvarenPusherMap.Create("t.tel1"),
        garvarenPusherMap.Create("t.no_pays"),
        garvarenPusherMap.Create("t.quarantaine")
      };
    }

    public override string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
    {
      StringBuilder Str = new StringBuilder();
      StringBuilder StrBldSiteClause = new StringBuilder();
      Str.Append("SELECT ");      
      // The sort_t and sort_a aliases let the ORDER BY added after the UNION name these columns in
      // both halves.
      Str.Append("t.t_lastmodif AS sort_t, t.no_adresses AS sort_a, ");
      Str.Append("true as del");
      foreach (garvarenPusherMap PIM in this._Maps)
      {
        Str.Append(", ");
        // In this half the address has an owner, so the client number comes from the address row,
        // and the address is marked as not the default one.
        if (PIM.GARVARENName == "no_client") Str.Append("t.no_membre");
        else if (PIM.GARVARENName == "isdefault") Str.Append("false AS isd");
        else PIM.CompleteStringBuilder(Str);
      }
      Str.Append(" FROM adresses AS t LEFT JOIN membre AS m ON (m.no_membre = t.no_membre) WHERE m.no_membre IS NOT NULL AND m.mail <> '' AND ");
      switch (TypeQuery)
      {
        case IPSIOQueryType.ID:
          // The {0} is written as is, so the returned string still holds a format placeholder in
          // each half of the UNION.
          Str.Append("t.no_adresses IN ({0}) ");
          break;
        case IPSIOQueryType.REV:
          Str.Append(this.GetTLastModif(null, null));
          break;
        default:
          // Any query type other than ID or REV throws here, before the second SELECT is built.
          throw new ArgumentException();
      }
      Str.Append(" UNION ");
      Str.Append("SELECT ");
      Str.Append("t.t_lastmodif AS sort_t, t.no_adresses AS sort_a, ");
      Str.Append("true as del");
      foreach (garvarenPusherMap PIM in this._Maps)
      {
        Str.Append(", ");
        // This half keeps only rows where t.no_membre IS NULL, so the client number has to come
        // from the member row instead, and the address is flagged as default.
        if (PIM.GARVARENName == "no_client") Str.Append("m.no_membre");
        else if (PIM.GARVARENName == "isdefault") Str.Append("true AS isd");
        else PIM.CompleteStringBuilder(Str);
      }
      Str.Append(" FROM membre AS m LEFT JOIN familleclient AS fc USING (no_familleclient) LEFT JOIN adresses AS t ON (t.no_adresses = fc.no_adresses) WHERE t.no_membre IS NULL AND m.mail <> '' AND ");
      switch (TypeQuery)
      {
        case IPSIOQueryType.ID:
          Str.Append("t.no_adresses IN ({0}) ");
          break;
        case IPSIOQueryType.REV:
          Str.Append(this.GetTLastModif(null, null));
          break;
        default:
          throw new ArgumentException();
      }
      // ORDER BY and LIMIT come after the second SELECT, so they sort and cap the whole UNION
      // rather than one half.
      if (TypeQuery == IPSIOQueryType.REV)
      {
        Str.Append(" ORDER BY sort_t ASC, sort_a ASC");
        Str.Append(" LIMIT ");
        Str.Append(this.LimitTip);
      }

      return Str.ToString();
    }
  }
}
