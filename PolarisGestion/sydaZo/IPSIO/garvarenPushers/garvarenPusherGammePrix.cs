/*
 * Publishes the price ranges of si_gamme_prix, up to 1000 rows per batch. no_si_gamme_prix is
 * exposed as no_gamme_prix, and prixmini and prixmaxi are renamed mini and maxi. Rows are limited
 * to the configured site, and quarantined rows are treated as deleted.
 */
using System;
using System.Text;
using IOLicence;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    [Obsolete]
    internal class garvarenPusherGammePrix : garvarenPusher
    {
        public garvarenPusherGammePrix() : base("gamme_prix", "si_gamme_prix", "t", 1000, LoadResources.LoadPack.PseudoTranslate("Gammes de prix"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("no_gamme_prix" , "t.no_si_gamme_prix"),
                garvarenPusher.garvarenPusherMap.Create("t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("mini" , "t.prixmini"),
                garvarenPusher.garvarenPusherMap.Create("maxi" , "t.prixmaxi")
            };
        }

        /// <summary>
        /// Adds an AND only if the base already wrote a condition, then filters on Config.NoSiSite.
        /// Returns true because the clause is no longer empty.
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

        protected override void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
        {
            // A price range stays live only while t.quarantaine is 0.
            StringToComplete.Append("(t.quarantaine = 0)");
        }
    }
}
