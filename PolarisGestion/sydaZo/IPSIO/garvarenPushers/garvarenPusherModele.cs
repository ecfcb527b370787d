/*
 * Publishes product models from modele with their per-site texts, current VAT rate and theme list,
 * up to 100 rows per batch. The extra joins find the tax of the model's tax group for the site's
 * country, and the rate of that tax that is valid today. tags collects the model's theme numbers
 * from thememodele into an array sent as text.
 */
using System;
using System.Text;
using IOLicence;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    [Obsolete]
    internal class garvarenPusherModele : garvarenPusherSiTable
    {
        public garvarenPusherModele() : base("modele", "modele", "t", 100, LoadResources.LoadPack.PseudoTranslate("Modèles"))
        {
            // libelle lists the site label, then the model label, then the model code as sources.
            // tva_taux1 becomes 0 when no rate row matched.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_modele"),
                garvarenPusher.garvarenPusherMap.Create("t.no_sous_famille"),
                garvarenPusher.garvarenPusherMap.Create("t.no_marque"),
                garvarenPusher.garvarenPusherMap.Create("t.no_categorie1"),
                garvarenPusher.garvarenPusherMap.Create("t.no_categorie2"),
                garvarenPusher.garvarenPusherMap.Create("t.no_categorie3"),
                garvarenPusher.garvarenPusherMap.Create("t.no_categorie4"),
                garvarenPusher.garvarenPusherMap.Create("t.encombrement"),
                garvarenPusher.garvarenPusherMap.Create("si.summary"),
                garvarenPusher.garvarenPusherMap.Create("t.code_modele"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle", "t.code_modele"),
                garvarenPusher.garvarenPusherMap.Create("si.description"),
                garvarenPusher.garvarenPusherMap.Create("si.home_rating"),
                garvarenPusher.garvarenPusherMap.Create("tva_taux1" , "COALESCE(tt.taux, 0)"),
                garvarenPusher.garvarenPusherMap.Create("tags" , "(SELECT ARRAY_ACCUM(tm.no_theme) :: text FROM thememodele AS tm WHERE tm.no_modele = t.no_modele)"),
				garvarenPusher.garvarenPusherMap.Create("t.ecotaxeht")
            };
        }

        protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
        {
            // The base si join is written first; the tax joins that follow use only t and their
            // own aliases.
            base.ComputeAdditionalGetDataQueryJoins(StringToComplete, Config);

            // Only non-quarantined taxes for Config.NoPays are joined; for example, NoPays 1 gives
            // tax.no_pays = 1.
            StringToComplete.AppendFormat(" LEFT JOIN taxe AS tax ON (tax.no_groupe_taxe = t.no_groupe_taxe AND tax.quarantaine = 0 AND tax.no_pays = {0})", Config.NoPays);
            // A rate is joined only if it is not quarantined and CURRENT_DATE falls between its
            // date_debut and date_fin.
            StringToComplete.Append(" LEFT JOIN tauxtaxe AS tt ON (tt.no_taxe = tax.no_taxe AND CURRENT_DATE BETWEEN date_debut AND date_fin AND tt.quarantaine = 0)");
        }
    }
}
