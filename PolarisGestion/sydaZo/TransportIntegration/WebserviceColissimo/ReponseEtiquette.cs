/*
 * Result of a label request: parcel number, label PDF bytes and CN23 bytes.
 */
namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class ReponseEtiquette
    {
        public string NoColis;
        public byte[] PDF;
        public byte[] CN23;
    }
}
