/*
 * Publishes brands from marque with per-site texts from the si join, up to 100 rows per batch.
 * no_marque is read from t, and nom lists si.libelle and then t.nom as sources. The remaining
 * fields are given without a table prefix.
 */
using System;
using IOLicence;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    /// <summary>
    /// Pusher pour les marques
    /// </summary>
    [Obsolete]
    internal class garvarenPusherMarque : garvarenPusherSiTable
    {
        public garvarenPusherMarque() : base("marque", "marque", "t", 100, LoadResources.LoadPack.PseudoTranslate("Marques"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("no_marque" , "t.no_marque"),
                garvarenPusher.garvarenPusherMap.Create("nom" , "si.libelle" , "t.nom"),
                garvarenPusher.garvarenPusherMap.Create("no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("smart_url"),
                garvarenPusher.garvarenPusherMap.Create("summary"),
                garvarenPusher.garvarenPusherMap.Create("description"),
				garvarenPusher.garvarenPusherMap.Create("description2"),
            };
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
