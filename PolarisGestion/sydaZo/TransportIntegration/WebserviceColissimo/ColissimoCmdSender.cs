/*
 * Wraps the sender Address with an optional sender parcel reference.
 */
namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Sender
    {
        public string senderParcelRef;

        public Address address;

        public Sender(Address address, string senderParcelRef = null)
        {
            this.senderParcelRef = senderParcelRef;
            this.address = address;
        }
    }
}
