/*
 * Publishes countries from pays, with number, name, province and ISO code, up to 500 rows per
 * batch. It derives directly from garvarenPusher, so this class adds no per-site join.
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
    internal class garvarenPusherPays : garvarenPusher
    {
        public garvarenPusherPays() : base("pays", "pays", "t", 500, LoadResources.LoadPack.PseudoTranslate("Pays"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_pays"),
                garvarenPusher.garvarenPusherMap.Create("t.pays"),
                garvarenPusher.garvarenPusherMap.Create("t.Province"),
                garvarenPusher.garvarenPusherMap.Create("t.CodeISO")
            };
        }
    }
}
