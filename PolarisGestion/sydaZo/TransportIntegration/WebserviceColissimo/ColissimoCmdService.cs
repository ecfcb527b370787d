/*
 * Holds the product and order data of a label request.
 */
using System;
using System.Net.Http;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Service
    {
        public string productCode;
        public string depositDate;
        public string transportationAmount;
        public string totalAmount;
        public string orderNumber;
        public string commercialName;

        public string returnTypeChoice;

        public Service(Produits productCode,
            string orderNo = null,
            DateTime? depositDate = null)
        {
            // Stores the enum name, for example Produits.DOS gives "DOS";
            // CmdGenerateLabel.CheckService may rewrite it.
            this.productCode = Convert.ToString(productCode);
            this.orderNumber = orderNo;
            // With no date given, today's local date is used, formatted as yyyy-MM-dd.
            this.depositDate = depositDate == null ? DateTime.Now.ToString("yyyy-MM-dd") : ((DateTime)depositDate).ToString("yyyy-MM-dd");
        }
    }
}
