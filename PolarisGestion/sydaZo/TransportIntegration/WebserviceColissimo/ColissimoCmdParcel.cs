/*
 * Parcel data for a label request. The constructor turns caller-friendly values into the request's
 * integer and string encodings.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Parcel
    {
        public int insuranceValue;
        public string recommendationLevel;
        public decimal weight;
        public int nonMachinable;
        public int returnReceipt;
        public int ftd;

        public Parcel(decimal weight,
            bool returnReceipt = false,
            bool? nonMachinable = null, 
            decimal insuranceValue = 0, 
            int recommendationLevel = 0)
        {
            // Insurance is stored in hundredths: 125.50 gives 12550. A zero or negative value
            // leaves the field at 0.
            if (insuranceValue > 0)
                this.insuranceValue = Convert.ToInt32(insuranceValue * 100);

            // A level of 2 gives "R2"; 0 or less leaves the field null.
            if (recommendationLevel > 0)
                this.recommendationLevel = "R" + recommendationLevel.ToString();
            this.weight = Math.Round(weight, 2);
            this.returnReceipt = returnReceipt ? 1 : 0;
            // A null argument leaves the field at 0, the same as false.
            if (nonMachinable != null)
                this.nonMachinable = (bool)nonMachinable ? 1 : 0;

        }
    }
}
