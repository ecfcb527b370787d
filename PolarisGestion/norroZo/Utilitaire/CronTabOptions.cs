/*
 * Bit flags that configure a scheduled task and combine with |. Each member is a distinct power of
 * two from 1 to 512 with a French label. A stored integer such as 18 (2 | 16) therefore means a
 * system task that is deleted after it runs.
 */
using System;
using System.ComponentModel;

namespace norroZo.Utilitaire
{
    [Flags]
    public enum CronTabOptions
    {
        [Description("Non utilisé")]
        NonUsed1 = 1,
        [Description("Tâche système")]
        SystemTask = 2,
        [Description("Seulement en cas d'erreur")]
        SendOnlyWhenError = 4,
        [Description("Prévenir les connectés au service")]
        WarnEverybody = 8,
        [Description("Supprimer la tâche après son exécution")]
        DeleteAfterExecution = 16,
        [Description("Afficher la progression sur l'OSD pour le propriétaire")]
        OSDInform = 32,
        [Description("Afficher la progression sur l'OSD pour tous")]
        OSDInformAll = 64,
        [Description("Ne pas exécuter si heure manquée")]
        DoNotIfInLate = 128,
        [Description("Exécuter sur le TLR")]
        StartTLR = 256,
        [Description("Exécuter en mode débogage")]
        DebugMode = 512,
    }
}
