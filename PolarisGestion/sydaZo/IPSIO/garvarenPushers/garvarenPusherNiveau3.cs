/*
 * Publishes level-3 variant values from niveau3 with their per-site label and description from the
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
    internal class garvarenPusherNiveau3 : garvarenPusherSiTable
    {
        public garvarenPusherNiveau3() : base("niveau3", "niveau3", "t", 100, LoadResources.LoadPack.PseudoTranslate("Niveaux 3 de déclinaison"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_niveau3"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("si.description")
            };
        }
    }
}
