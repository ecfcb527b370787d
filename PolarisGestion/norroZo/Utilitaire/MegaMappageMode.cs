namespace norroZo.Utilitaire
{
    /// <summary>
    /// Only Direct keeps nothing in memory. Cached and Buffered both remember the external numbers
    /// they have read.
    /// </summary>
    public enum MegaMappageMode
    {
        Direct = 1,
        Cached = 2,
        Buffered = 3,
        /// <summary>
        /// Traduction complète dans les deux sens : chaque catégorie est lue en entier à son premier usage et gardée en
        /// mémoire, interne → externe (points de reprise, variables) comme externe → interne (clients, adresses, pays
        /// reçus du site) ; les écritures vont à la base et au cache, ResetCache le vide après une modification faite
        /// directement en base (PrestaShopWebService.PlanResyncAll).
        /// </summary>
        TranslateAll = 4,
    }
}
