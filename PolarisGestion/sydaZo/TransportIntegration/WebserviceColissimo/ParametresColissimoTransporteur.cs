/*
 * Holds per-carrier Colissimo settings, serialised as XML. PoidsEmballage is added to the computed
 * weight when PoidsAutomatique is on.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using TemplateObjet;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class ParametresColissimoTransporteur : SerializableXml<ParametresColissimoTransporteur>
    {
        public Produits TypeProduit;
        public Boolean Assurance;
        public int PoidsEmballage = 1;
        public bool PoidsAutomatique = true;
    }
}
