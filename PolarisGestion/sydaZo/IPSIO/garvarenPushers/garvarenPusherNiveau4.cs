/*
 * Publishes level-4 variant values from niveau4 with their per-site label and description from the
 * si join, up to 100 rows per batch. libelle lists si.libelle and then t.libelle as sources.
 */
using System;
using IOLicence;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    [Obsolete]
    internal class garvarenPusherNiveau4 : garvarenPusherSiTable
    {
        public garvarenPusherNiveau4() : base("niveau4", "niveau4", "t", 100, LoadResources.LoadPack.PseudoTranslate("Niveaux 4 de déclinaison"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau4"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("si.description")
            };
        }
    }
}
