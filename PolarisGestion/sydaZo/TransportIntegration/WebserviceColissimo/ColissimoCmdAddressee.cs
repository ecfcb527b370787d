/*
 * Wraps the recipient Address with an optional parcel reference, barcode reference and service
 * info, each null unless given.
 */
namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Addressee
    {
        public string addresseeParcelRef;
        public string codeBarForReference;
        public string serviceInfo;
        public Address address;

        public Addressee(Address address,
            string addresseeParcelRef = null, string codeBarForReference = null, string serviceInfo = null)
        {
            this.addresseeParcelRef = addresseeParcelRef;
            this.codeBarForReference = codeBarForReference;
            this.serviceInfo = serviceInfo;
            this.address = address;
        }
    }
}
