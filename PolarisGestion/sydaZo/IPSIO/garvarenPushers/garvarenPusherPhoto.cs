/*
 * Publishes product photos from the photo table. Each row carries its number, md5 and size, and a
 * data field that CreatePhoto builds from t.no_photo.
 */
using System;
using System.Data.SqlClient;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    /// <summary>
    /// Pusher pour les images d'articles
    /// </summary>
    [Obsolete]
    internal class garvarenPusherPhoto : garvarenPusher
    {
        /// <summary>
        /// Passes 1 as the limit, so each batch holds a single photo row.
        /// </summary>
        public garvarenPusherPhoto() : base("photo", "photo", "t", 1, LoadResources.LoadPack.PseudoTranslate("Photos des produits"))
        {
            _Maps = new garvarenPusher.garvarenPusherMap[] {
                garvarenPusher.garvarenPusherMap.Create("t.no_photo"),
                garvarenPusher.garvarenPusherMap.Create("t.md5"),
                garvarenPusher.garvarenPusherMap.Create("t.size"),
                garvarenPusher.garvarenPusherMap.CreatePhoto("data" , "t.no_photo")
            };
        }
    }
}
