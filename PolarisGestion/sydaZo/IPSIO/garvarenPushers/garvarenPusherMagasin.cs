/*
 * Publishes stores from magasin, with per-site texts from the si join inherited from
 * garvarenPusherSiTable, up to 100 rows per batch. Address, phone, fax, mail and quarantine
 * columns come straight from the store row. The nom field lists si.libelle and then t.nom as
 * sources.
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
    internal class garvarenPusherMagasin : garvarenPusherSiTable
    {
        public garvarenPusherMagasin() : base("magasin", "magasin", "t", 100, LoadResources.LoadPack.PseudoTranslate("Informations magasins"))
        {
            // description and published are wrapped in COALESCE. A store with no si row for the
            // site is therefore sent with an empty description and a published value of 0 instead
            // of nulls.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_magasin"),
                garvarenPusher.garvarenPusherMap.Create("t.code_magasin"),
                garvarenPusher.garvarenPusherMap.Create("nom" , "si.libelle" , "t.nom"),
                garvarenPusher.garvarenPusherMap.Create("t.adresse1"),
                garvarenPusher.garvarenPusherMap.Create("t.adresse2"),
                garvarenPusher.garvarenPusherMap.Create("t.adresse3"),
                garvarenPusher.garvarenPusherMap.Create("t.code_postal"),
                garvarenPusher.garvarenPusherMap.Create("t.ville"),
                garvarenPusher.garvarenPusherMap.Create("t.no_pays"),
                garvarenPusher.garvarenPusherMap.Create("t.tel1"),
                garvarenPusher.garvarenPusherMap.Create("t.tel2"),
                garvarenPusher.garvarenPusherMap.Create("t.tel3"),
                garvarenPusher.garvarenPusherMap.Create("t.fax"),
                garvarenPusher.garvarenPusherMap.Create("t.mail1"),
                garvarenPusher.garvarenPusherMap.Create("t.quarantaine"),
                garvarenPusher.garvarenPusherMap.Create("si.no_sequencephoto"),
                garvarenPusher.garvarenPusherMap.Create("description" , "COALESCE(si.description, '')"),
		        garvarenPusher.garvarenPusherMap.Create("published" , "COALESCE(si.published, 0)")
            };
        }
    }
}
