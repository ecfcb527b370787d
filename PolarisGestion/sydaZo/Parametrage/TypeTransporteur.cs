/*
 * Lists delivery kinds for a carrier, each labelled by a French Description. Values run 0 to 6
 * without gaps, and Autre (6) is the member for any kind not listed.
 */
using System.ComponentModel;

namespace sydaZo.Parametrage
{
    public enum TypeTransporteur
    {
        [Description("Livraison traditionnelle")]
        Transporteur = 0x00,
        [Description("Livraison express")]
        TransporteurExpress = 0x01,
        [Description("Retrait marchandise")]
        Retrait = 0x02,
        [Description("Retrait en points relai")]
        Relai = 0x03,
        [Description("Livraison en gare, aéroport...")]
        Gare = 0x04,
        [Description("Livraison digitale (téléchargement)")]
        Digitale = 0x05,
        [Description("Autre type de transporteur")]
        Autre = 0x06
    }
}
