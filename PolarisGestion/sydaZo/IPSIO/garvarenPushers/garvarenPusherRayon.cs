/*
 * Publishes product departments from rayon with their code, per-site label, photo sequence, order,
 * smart_url, summary and description, up to 50 rows per batch.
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
    internal class garvarenPusherRayon : garvarenPusherSiTable
    {
        public garvarenPusherRayon() : base("rayon", "rayon", "t", 50, LoadResources.LoadPack.PseudoTranslate("Rayons des produits"))
        {
            // smart_url is sent as an empty string rather than null when the site has no value;
            // libelle lists si.libelle and then t.libelle.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_rayon"),
                garvarenPusher.garvarenPusherMap.Create("t.code_rayon"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("si.no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("si.ordre"),
                garvarenPusher.garvarenPusherMap.Create("smart_url" , "COALESCE(si.smart_url, '')"),
                garvarenPusher.garvarenPusherMap.Create("si.summary"),
                garvarenPusher.garvarenPusherMap.Create("si.description")
            };
        }
    }
}
