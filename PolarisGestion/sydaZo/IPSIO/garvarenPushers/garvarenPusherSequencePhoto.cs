/*
 * Publishes photo sequences from sequencephoto with their name and their ordered list of photos,
 * up to 100 rows per batch. The extra join groups listesequencephoto by sequence into the diapo
 * subquery. Dependencies declares diapo, keyed on no_sequencephoto, as a dependency of this table.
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
    internal class garvarenPusherSequencePhoto : garvarenPusher
    {
        /// <summary>
        /// A new array is built on every read of the property.
        /// </summary>
        public override garvarenPusher.Dependency[] Dependencies
        {
            get
            {
                return new garvarenPusher.Dependency[] {
                    new garvarenPusher.Dependency("diapo" , "no_sequencephoto")
                };
            }
        }

        protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
        {
            base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);

            // For each sequence, diapo gathers the photo numbers ordered by index and the latest
            // t_lastmodif among them. For example, rows (index 2, photo 9) and (index 1, photo 7)
            // give nos_photos {7,9}. Because it is a LEFT JOIN, a sequence with no photos still
            // appears, with null columns.
            StringToComplete.Append("\r\n                LEFT JOIN (\r\n                            SELECT p.no_sequencephoto,  ARRAY_ACCUM(p.no_photo ORDER BY p.index) AS nos_photos, MAX(p.t_lastmodif) AS t_lastmodif\r\n                            FROM listesequencephoto AS p\r\n                            GROUP BY p.no_sequencephoto) AS diapo ON (diapo.no_sequencephoto = t.no_sequencephoto)");
        }

        public garvarenPusherSequencePhoto() : base("sequencephoto", "sequencephoto", "t", 100, LoadResources.LoadPack.PseudoTranslate("Attributions des photos"))
        {
            // photos is sent as the text form of the diapo array.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("t.nom"),
                garvarenPusher.garvarenPusherMap.Create("photos" , "diapo.nos_photos :: TEXT")
            };
        }
    }
}
