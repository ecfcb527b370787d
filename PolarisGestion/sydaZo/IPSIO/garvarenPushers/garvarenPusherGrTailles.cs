/*
 * Publishes size grids from grille_taille, sending only their number and label, up to 100 rows per
 * batch. It derives directly from garvarenPusher, so no per-site si join is added.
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
    internal class garvarenPusherGrTailles : garvarenPusher
    {
        public garvarenPusherGrTailles() 
            : base("grille_taille", "grille_taille", "t", 100, LoadResources.LoadPack.PseudoTranslate("Grilles de tailles"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_grille_taille"),
                garvarenPusher.garvarenPusherMap.Create("t.libelle"),
            };
        }
    }
}
