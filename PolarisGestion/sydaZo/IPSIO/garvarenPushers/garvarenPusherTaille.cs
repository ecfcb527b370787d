/*
 * Publishes size labels from libtaille with their order, label and owning size grid, up to 100
 * rows per batch. It derives directly from garvarenPusher, so this class adds no per-site join.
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
    internal class garvarenPusherTaille : garvarenPusher
    {
        public garvarenPusherTaille() : base("libtaille", "libtaille", "t", 100, LoadResources.LoadPack.PseudoTranslate("Tailles de produit"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_libtaille"),
                garvarenPusher.garvarenPusherMap.Create("t.ordre"),
                garvarenPusher.garvarenPusherMap.Create("t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("t.no_grille_taille")
            };
        }
    }
}
