/*
 * Kinds of system notification, each with a French label; the members take the implicit values 0
 * to 4.
 */
using System.ComponentModel;

namespace norroZo.IMail
{
    public enum TypeInfoSyst
    {
        [Description("Alertes systèmes")]
        SystemAlerts,
        [Description("Alertes de stock")]
        StockAlerts,
        [Description("Notifications de préparations d'impression")]
        PrepaImp,
        [Description("Gestion des réservations client")]
        ResaClient,
        [Description("Nouvelles commandes Internet")]
        CommandesInternet,
    }
}
