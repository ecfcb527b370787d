namespace sydaZo.TransportIntegration
{
    /// <summary>
    /// Holds both output file names; each stays null until assigned.
    /// </summary>
    public class FichierEtiquette
    {
        public string NomEtiquette;  // nom du fichier avec l'étiquette
        public string NomCN23;       // nom du fichier avec la douanette

        public FichierEtiquette()
        { }

    }
}
