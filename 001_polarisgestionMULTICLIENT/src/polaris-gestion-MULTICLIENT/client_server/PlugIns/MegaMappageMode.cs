namespace norroZo.Utilitaire
{
    public enum MegaMappageMode
    {
        Direct = 1,
        Cached = 2,
        Buffered = 3,
    }
}
