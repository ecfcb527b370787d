/*
 * Pushes sale headers for the configured stores, one element for each sale period. Each header row
 * carries up to six start dates, date1 to date6, from its store row, plus a final end date. Period
 * i runs from date i to date i+1. When the next date is NULL, the period ends at date_fin instead,
 * and the remaining indexes are trashed. Ids are the header number followed by the digit 1 to 6,
 * matched by the key*10+i test in ID queries. CompletePushMessage reads the columns by position,
 * so the SELECT order must stay as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepGestionBase;
using System.Web;
using TemplateObjet;
using LoadResources;
using RepCommon;
using RepGestionSQL;


namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherPromos : garvarenPusher
  {
    public garvarenPusherPromos()
      : base("promos", "soldeentete", "t", 100, LoadPack.PseudoTranslate("Soldes et Promotions"))
    {
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_promos", "t.no_soldeentete"),
        garvarenPusherMap.Create("t.libelle"),
        garvarenPusherMap.Create("t.date_debut"),
        garvarenPusherMap.Create("t.date_fin"),
        garvarenPusherMap.Create("t.promotion"),
        garvarenPusherMap.Create("t.code")        
      };
    }

    public override string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
    {      
      StringBuilder Str = new StringBuilder();
      Str.Append("SELECT ");      
      Str.Append(this.GetRevField(null, null, null));
      this.DeleteDetector(Str, Config);
      // The reader expects the header number at position 3, libelle, promotion and code at 4 to 6,
      // date1 to date6 at 7 to 12, and date_fin at 13.
      Str.Append(", t.no_soldeentete, t.libelle, t.promotion, t.code, sm.date1, sm.date2, sm.date3, sm.date4, sm.date5, sm.date6, sm.date_fin ");
      Str.Append("FROM soldeentete AS t ");      
      // The join keeps only store rows whose store is among Config.NoMagasin. A header with no
      // such row gets NULL sm columns.
      Str.AppendFormat("LEFT JOIN soldemagasin AS sm ON (sm.no_soldeentete = t.no_soldeentete AND sm.no_magasin IN ({0})) ", Config.NoMagasin);
      Str.Append("WHERE ");
      switch (TypeQuery)
      {
        case IPSIOQueryType.ID:          
          // Each of the six ORs tests whether key*10+i is among the ids, so header 7 matches the
          // ids 71 to 76.
          Str.Append("(FALSE");          
          for(int i=1;i<7;i++)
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
      // A header is live only while it is out of quarantine, is flagged for internet, its store
      // row is out of quarantine and that row has not passed its end date.
      StringToComplete.Append("(t.quarantaine = 0 AND t.internet AND sm.quarantaine = 0 AND sm.date_fin >= CURRENT_DATE)");
    }

    /// <summary>
    /// Writes a trash element for one derived id, the header number followed by the period digit.
    /// </summary>
    private void Trash(StringBuilder message, string no, int demarque)
    {
      message.Append("<");
      message.Append(this.garvarenName);
      message.Append(" trash=\"1\"");
      message.Append(">");
      message.Append("<no_promos>");
      message.Append(no);
      message.Append(demarque);
      message.Append("</no_promos>");
      message.Append("</");
      message.Append(this.garvarenName);
      message.Append(">");
    }

    public override garvarenRevision CompletePushMessage(ContexteReplicateur ctx, System.Text.StringBuilder Message, garvarenSite Config, string Query, bool directID, out List<string> UpdatedIds)
    {
      List<string> done = new List<string>();
      garvarenRevision lastRev = garvarenRevision.Empty;
      SQLDirectReader reader = new SQLDirectReader(ctx.SqlConnection, Query.ToString());
      reader.DatasTraitment += delegate(SQLDirectReader sreader, SQLReaderResult result)
      {
        while (result.DataReader.Read())
        {
          int boucle = 0;
          lastRev = new garvarenRevision(result.DataReader.GetDateTime(boucle++), result.DataReader.GetString(boucle++));
          bool supp = ! result.DataReader.GetBoolean(boucle++);
          string no = result.DataReader.GetString(boucle++);
          // When pushing by explicit id, a deleted header throws instead of being trashed.
          if(directID && supp)
          {
            throw new MustNotPushException(TableName, no);
          }
          if (supp)
          {

            // A deleted header trashes all six period ids.
            for (int i = 1; i < 7; i++)
            {
              done.Add(no + i);
              Trash(Message, no, i);
            }
          }
          else
          {
            
            for (int i = 1; i < 7; i++)
            { 
              done.Add(no + i);
              // Period i starts at date i, position 6+i, and ends at the next date, position 7+i.
              // For i = 6 that next position is 13, date_fin.
              DateTime debut = result.DataReader.GetDateTime(6 + i);
              var fin_var = result.DataReader.GetValue(7 + i);
              DateTime fin;
              bool lasttime = false;
              // When the next date is NULL, this period ends at date_fin, and the later indexes
              // are trashed. For example, with date3 NULL, periods 1 and 2 are sent, and ids 3 to
              // 6 are trashed during period 2.
              if (fin_var is DBNull || fin_var == null)
              {
                fin = result.DataReader.GetDateTime(13);
                for (int j = i + 1; j < 7; j++)
                {
                  done.Add(no + j);
                  Trash(Message, no, j);
                }
                lasttime = true;
              }
              else
              {
                fin = Convert.ToDateTime(fin_var);
              }             
              // The index goes back to 4 so that libelle, promotion and code are read again for
              // each period.
              boucle = 4;
              Message.Append("<");
              Message.Append(this.garvarenName);
              Message.Append(">");
              Message.Append("<no_promos>");
              Message.Append(no);
              Message.Append(i);
              Message.Append("</no_promos>");
              Message.Append("<libelle>");
              Message.Append(HttpUtility.HtmlEncode(result.DataReader.GetString(boucle++)));
              Message.Append("</libelle>");
              Message.Append("<promotion>");
              Message.Append(HttpUtility.HtmlEncode(Convert.ToString(result.DataReader.GetString(boucle++))));
              Message.Append("</promotion>");
              Message.Append("<code>");
              Message.Append(HttpUtility.HtmlEncode(result.DataReader.GetString(boucle++)));
              Message.Append("</code>");
              Message.Append("<date_debut>");
              // Both dates go through StringSQL.FormatSQLDate and are then HTML-encoded.
              Message.Append(HttpUtility.HtmlEncode(StringSQL.FormatSQLDate(debut)));
              Message.Append("</date_debut>");
              Message.Append("<date_fin>");
              Message.Append(HttpUtility.HtmlEncode(StringSQL.FormatSQLDate(fin)));
              Message.Append("</date_fin>");
              Message.Append("</");
              Message.Append(this.garvarenName);
              Message.Append(">");
              // After a period that ran to date_fin, the loop stops, because the later indexes
              // were already trashed.
              if (lasttime)
                break;
            }
          }
        }
      };
      
      reader.Execute(new object[] { ctx.SqlConnection });
      UpdatedIds = done;
      return lastRev;
    }
  }
}
