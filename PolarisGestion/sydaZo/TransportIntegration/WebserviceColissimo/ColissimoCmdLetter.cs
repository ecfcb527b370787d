/*
 * Groups the service, parcel, sender, addressee and optional customs declarations of one label.
 * Customs declarations start null unless given and are created by CmdGenerateLabel.Check when the
 * destination needs them.
 */
namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Letter
    {
        public Service service;
        public Parcel parcel;
        public CustomsDeclarations customsDeclarations;
        public Sender sender;
        public Addressee addressee;

        public Letter(Service service,
            Parcel parcel,
            Sender sender,
            Addressee addressee,
            CustomsDeclarations customsDeclarations = null)
        {
            this.service = service;
            this.parcel = parcel;
            this.sender = sender;
            this.addressee = addressee;
            this.customsDeclarations = customsDeclarations;
        }
    }
}
