/*
 * Publishes keywords from the theme table under the name tag, up to 500 rows per batch. no_theme
 * is exposed as no_tag and no_groupetheme as no_groupetag, and the texts come per site from si.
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
    internal class garvarenPusherTag : garvarenPusherSiTable
    {
        public garvarenPusherTag() : base("tag", "theme", "t", 500, LoadResources.LoadPack.PseudoTranslate("Mots clés"))
        {
            // smart_url is built from 'tag' and the theme number when the site value is null or
            // empty; for example, theme 42 gives tag42.
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("no_tag" , "t.no_theme"),
                garvarenPusher.garvarenPusherMap.Create("no_groupetag" , "t.no_groupetheme"),
                garvarenPusher.garvarenPusherMap.Create("libelle" , "si.libelle", "t.libelle"),
                garvarenPusher.garvarenPusherMap.Create("smart_url" , "CASE WHEN COALESCE(si.smart_url, '') = '' THEN CONCAT('tag', t.no_theme::VARCHAR) ELSE si.smart_url END"),
                garvarenPusher.garvarenPusherMap.Create("si.summary"),
                garvarenPusher.garvarenPusherMap.Create("si.description"),
                garvarenPusher.garvarenPusherMap.Create("si.no_sequencephoto")
            };
        }

        /// <summary>
        /// Keeps the base behaviour unchanged.
        /// </summary>
        protected override void OnBeforeDataQuery()
        {
            base.OnBeforeDataQuery();
        }
    }
}
