using System;
using IOLicence;
using Parametre;
using RepCommon;
using RepGestionBase;
using RepMetier.ParamGene;
using TemplateObjet;
using sydaZo;
using sydaZo_Server.IPSIO;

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
