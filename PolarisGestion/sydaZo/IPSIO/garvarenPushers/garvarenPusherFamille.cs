/*
 * Publishes product families from famille, with their per-site texts taken from the si join that
 * garvarenPusherSiTable adds, in batches of up to 100 rows. Each map entry names the exposed field
 * and its source expression.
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
    internal class garvarenPusherFamille : garvarenPusherSiTable
    {
        public garvarenPusherFamille() : base("famille", "famille", "t", 100, LoadResources.LoadPack.PseudoTranslate("Familles de produit"))
        {
            // libelle lists si.libelle and then t.libelle as its sources. smart_url is COALESCEd,
            // so a family with no site value is sent as an empty string instead of null.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_famille"),
                garvarenPusher.garvarenPusherMap.Create("t.no_rayon"),
                garvarenPusher.garvarenPusherMap.Create("t.code_famille"),
                garvarenPusher.garvarenPusherMap.Create("t.code_rf"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("si.no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("smart_url" , "COALESCE(si.smart_url, '')"),
                garvarenPusher.garvarenPusherMap.Create("si.ordre"),
                garvarenPusher.garvarenPusherMap.Create("si.summary"),
                garvarenPusher.garvarenPusherMap.Create("si.description")
            };
        }
    }
}
