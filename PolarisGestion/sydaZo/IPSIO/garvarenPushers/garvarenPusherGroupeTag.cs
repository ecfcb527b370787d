/*
 * Publishes keyword groups from the groupetheme table under the name groupetag, up to 100 rows per
 * batch. no_groupetheme is exposed as no_groupetag and the label passes through unchanged; no
 * per-site join is added.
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
    internal class garvarenPusherGroupeTag : garvarenPusher
    {
        public garvarenPusherGroupeTag() : base("groupetag", "groupetheme", "t", 100, LoadResources.LoadPack.PseudoTranslate("Groupes de mots clés"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("no_groupetag" , "t.no_groupetheme"),
                garvarenPusher.garvarenPusherMap.Create("t.libelle")
            };
        }
    }
}
