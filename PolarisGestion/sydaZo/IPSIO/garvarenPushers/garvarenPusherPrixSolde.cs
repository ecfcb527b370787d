/*
 * Pushes sale prices. Each soldeprix row holds up to six prices, pvs1 to pvs6, and a markdown
 * count. ComputeGetDataQuery selects the columns in a fixed order, and CompletePushMessage reads
 * them back by position. It turns each row into up to six promosdetail elements whose id is the
 * row number followed by the digit 1 to 6. Digits past the markdown count are trashed, and all six
 * are trashed when the row is flagged as deleted. The no_promos id uses the same scheme built on
 * the sale-header number, so it lines up with the promos pusher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using RepGestionBase;
using System.Web;
using TemplateObjet;
using LoadResources;
using RepGestionSQL;

namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherPrixSolde : garvarenPusher
  {
    public override Dependency[] Dependencies
    {
      get
      {
        return new Dependency[] { new Dependency("e", "no_entsol") };
      }
    }

    public garvarenPusherPrixSolde()
      : base("promosdetail", "soldeprix", "t", 100, LoadPack.PseudoTranslate("Détails des soldes et promotions"))
    {
      PerformKeepOnly = false;
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_promosdetail", "t.no_soldeprix"),
        garvarenPusherMap.Create("no_promos", "t.no_entsol"),
        garvarenPusherMap.Create("a.no_critmod"),
        garvarenPusherMap.Create("a.no_libtaille"),           
        garvarenPusherMap.Create("t.pvs")      
      };
    }

    protected override void OnBeforeDataQuery()
    {
      base.OnBeforeDataQuery();
    }

    public override string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
    {
      StringBuilder Str = new StringBuilder();
      Str.Append("SELECT ");
      Str.Append(this.GetRevField(null, null, null));
      // The delete condition is written as a SELECT column. The reader takes it as the boolean at
      // position 2, right after the two revision columns.
      DeleteDetector(Str, Config);
      // The reader expects the row number at position 3, the header at 4, no_critmod at 5,
      // no_libtaille at 6 and ndemarque at 7. Price pvs i sits at position 7+i, so pvs1 is at 8
      // and pvs6 at 13.
      Str.Append(", t.no_soldeprix, sm.no_soldeentete, a.no_critmod, a.no_libtaille, e.ndemarque, t.pvs1, t.pvs2, t.pvs3, t.pvs4, t.pvs5, t.pvs6 ");
      Str.Append("FROM soldeprix AS t ");
      Str.Append("LEFT JOIN article AS a ON (a.no_article = t.no_article) ");
      Str.Append("LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = t.no_soldemagasin) ");
      Str.Append("LEFT JOIN soldeentete AS e ON (e.no_soldeentete = sm.no_soldeentete) ");
      Str.Append("LEFT JOIN si_critmod AS sic ON (sic.no_critmod = a.no_critmod AND sic.no_si_site = ");
      Str.Append(Config.NoSiSite);
      Str.Append(") ");
      Str.Append("LEFT JOIN critmod AS si ON (si.no_critmod = a.no_critmod) ");
      Str.Append("LEFT JOIN modele AS m ON (m.no_modele = si.no_modele) ");
      Str.Append("WHERE ");
      // Only articles of the configured store are kept. Their model and modelcrit must be out of
      // quarantine, and the modelcrit must be published for the site.
      Str.AppendFormat("m.quarantaine = 0 AND si.quarantaine = 0 AND sic.published > 0 AND a.no_magasin = {0} AND ", Config.NoMagasin);
      switch(TypeQuery)
      {
        case IPSIOQueryType.ID:
          // The clause starts at FALSE so each of the six ORs can be added the same way. The key
          // times 10 plus i matches the pushed ids: key 42 with i = 3 gives 423, the same as "42"
          // followed by "3".
          Str.Append("(FALSE");
          for (int i = 1; i < 7; i++)
          {
            Str.Append(" OR ");
            Str.Append(GARVARENMergeKey);
            Str.Append("*10+" + i + " IN ({0})");
          }
          Str.Append(")");
          break;
        case IPSIOQueryType.REV:
          Str.Append(this.GetTLastModif(null, null));
          Str.Append(" ");
          // REV reads are ordered and capped at LimitTip rows.
          Str.Append(this.GetOrderBy(null, null, null));
          Str.Append(" LIMIT ");
          Str.Append(this.LimitTip);
          break;
        default:
          throw new ArgumentException();
      }
      return Str.ToString();
    }


    protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
    {
      StringToComplete.Append("(e.no_soldeentete IS NOT NULL AND e.quarantaine = 0 AND e.internet AND sm.quarantaine = 0 AND CURRENT_DATE <= sm.date_fin AND t.quarantaine = 0)");
    }

    /// <summary>
    /// Writes one trash element whose id is the row number followed by the demarque digit, for
    /// example "42" and 5 give "425".
    /// </summary>
    private void Trash(StringBuilder message, string no, int demarque)
    {
      message.Append("<");
      message.Append(this.garvarenName);
      message.Append(" trash=\"1\"");
      message.Append(">");
      message.Append("<no_promosdetail>");
      message.Append(no);
      message.Append(demarque);
      message.Append("</no_promosdetail>");
      message.Append("</");
      message.Append(this.garvarenName);
      message.Append(">");
    }

    public override garvarenRevision CompletePushMessage(ContexteReplicateur ctx, System.Text.StringBuilder Message, garvarenSite Config, string Query, bool directID, out List<string> UpdatedIds)
    {
      List<string> done = new List<string>();
      garvarenRevision lastRev = garvarenRevision.Empty;
      SQLDirectReader reader = new SQLDirectReader(ctx.SqlConnection, Query.ToString());
      // Rows are handled in this callback while Execute runs, and lastRev ends as the revision of
      // the last row read.
      reader.DatasTraitment += delegate(SQLDirectReader sreader, SQLReaderResult result)
      {
        while (result.DataReader.Read())
        {
          int boucle = 0;
          lastRev = new garvarenRevision(result.DataReader.GetDateTime(boucle++), result.DataReader.GetString(boucle++));
          // The detector column is true for live rows, so it is negated to get the deletion flag.
          bool supp = ! result.DataReader.GetBoolean(boucle++);
          string no = result.DataReader.GetString(boucle++);
          // When pushing by explicit id, a deleted row stops the push by throwing
          // MustNotPushException with the table and the row number.
          if (directID && supp)
          {
            throw new MustNotPushException(TableName, no);
          }
          if (supp)
          {
            // A deleted row trashes all six derived ids, whatever its markdown count.
            for(int i = 1; i<7; i++)
            {
              done.Add(no + i);
              Trash(Message, no, i);
            }
          }
          else
          {
            // Position 7 is ndemarque. With max = 2, ids "no1" and "no2" are sent with pvs1 and
            // pvs2, and ids 3 to 6 are trashed by the loop below.
            int max = result.DataReader.GetInt32(7);
            for (int i = 1; i <= max; i++)
            {
              done.Add(no + i);
              Message.Append("<");
              Message.Append(this.garvarenName);
              Message.Append(">");
              Message.Append("<no_promosdetail>");
              Message.Append(no);
              Message.Append(i);
              Message.Append("</no_promosdetail>");
              Message.Append("<no_promos>");
              // The header number followed by i gives the id of the matching period pushed by the
              // promos pusher.
              Message.Append(result.DataReader.GetString(4));
              Message.Append(i);
              Message.Append("</no_promos>");
              Message.Append("<no_critmod>");
              Message.Append(result.DataReader.GetString(5));
              Message.Append("</no_critmod>");
              Message.Append("<no_libtaille>");
              Message.Append(result.DataReader.GetString(6));
              Message.Append("</no_libtaille>");
              Message.Append("<pvs>");
              // The price is formatted with the invariant culture, so it always uses a dot as the
              // decimal separator, and is then HTML-encoded.
              Message.Append(HttpUtility.HtmlEncode(Convert.ToString(result.DataReader.GetDecimal(7 + i), CultureInfo.InvariantCulture)));
              Message.Append("</pvs>");
              Message.Append("</");
              Message.Append(this.garvarenName);
              Message.Append(">");
            }
            // When max is 0, this loop trashes all six ids.
            for (int i = max + 1; i < 7; i++)
            {
              done.Add(no + i);
              Trash(Message, no, i);
            }
          }
        }
      };
      reader.Execute(ctx.ProgressTraitment, new object[] {  });
      // UpdatedIds lists every derived id, whether it was sent or trashed.
      UpdatedIds = done;
      return lastRev;
    }

  }
}
