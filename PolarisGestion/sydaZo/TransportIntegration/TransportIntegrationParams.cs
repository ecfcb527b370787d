using System;

using TemplateObjet;
using sydaZo;
using sydaZo.GestionCdes;
using sydaZo.TransportIntegration.WebserviceColissimo;


namespace sydaZo.TransportIntegration
{
    /// <summary>
    /// Classe stockant la config du webservice Colissimo unifié et
    /// du webservice Colissimo spécifique au magasin
    /// </summary>
    public class TransportIntegrationParams: SerializableXml<TransportIntegrationParams>
    {
        /// <summary>
        /// Read from Transporteur.WebserviceParams; callers treat a null ParamsColissimo as "not
        /// Colissimo".
        /// </summary>
        public TransportServiceType Type;
        public ParametresColissimoTransporteur ParamsColissimo;
    }
}
