/*
 * Represents one label request: credentials, output format and the Letter to ship. Check must run
 * before sending. It first decides from the destination country whether customs declarations are
 * needed. It then rewrites the product code for that country and clears any insurance value the
 * final product does not allow. All changes are made in place on the shared Letter and its parts.
 */
using System;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class CmdGenerateLabel : IColissimoCmd
    {
        public string contractNumber;
        public string password;
        public OutputFormat outputFormat;
        public Letter letter;

        public CmdGenerateLabel(string contractNumber, string password, OutputFormat outputFormat, Letter letter)
        {
            this.contractNumber = contractNumber;
            this.password = password;
            this.outputFormat = outputFormat;
            this.letter = letter;
        }

        /// <summary>
        /// Creates empty declarations only when none exist, so that articles the caller adds later
        /// go into this object, and marks them as included.
        /// </summary>
        private void CustomDeclarationsNeeded()
        {
            if (letter.customsDeclarations == null)
                letter.customsDeclarations = new CustomsDeclarations();
            letter.customsDeclarations.includeCustomsDeclarations = 1;
        }

        private void AutoDetectCustoms()
        {
            // The country code must not be null, or Trim throws. The first group of codes needs no
            // customs. The listed overseas codes fall through to the default like any unlisted
            // code, so "ch" and "re" both get declarations.
            switch (letter.addressee.address.countryCode.Trim().ToLower())
            {
                case "fr":
                case "de":
                case "at":
                case "be":
                case "bg":
                case "cy":
                case "hr":
                case "dk":
                case "es":
                case "ee":
                case "fi":
                case "el":
                case "gr":
                case "hu":
                case "ie":
                case "it":
                case "lv":
                case "lt":
                case "lu":
                case "mt":
                case "nl":
                case "pl":
                case "pt":
                case "cz":
                case "ro":
                case "uk":
                case "gb":
                case "u1":
                case "sk":
                case "si":
                case "se":
                    break;
                case "gp":
                case "mq":
                case "gf":
                case "re":
                case "yt":
                case "g2":
                case "g3":
                case "wf":
                case "pf":
                case "pm":
                case "nc":
                case "tf":
                default:
                    CustomDeclarationsNeeded();
                    break;
            }
        }

        /// <summary>
        /// Runs in two passes. A "dom" product can become "COM" or "DOS", and the second block then
        /// re-examines "dos". Trace: DOM to "us" becomes DOS in the first pass, then COLI in the
        /// second. DOM to "re" becomes COM with ftd 1 and skips the second pass. DOM to "be" stays
        /// DOM.
        /// </summary>
        private void CheckService(string countryCode)
        {
            string code = countryCode.Trim().ToLower();
            // Product codes are compared after trimming and lower-casing, but the new codes are
            // written in upper case.
            if (letter.service.productCode.Trim().ToLower() == "dom")
            {
                switch (code)
                {
                    case "fr":
                        break;
                    case "gp":
                    case "mq":
                    case "gf":
                    case "re":
                    case "yt":
                    case "g2":
                    case "bl":
                    case "g3":
                    case "wf":
                    case "pm":
                    case "tf":
                        letter.service.productCode = "COM";
                        letter.parcel.ftd = 1;
                        break;
                    // In the DOM pass, "nc" and "pf" switch to COM without setting ftd; in the DOS
                    // pass below they do set it.
                    case "nc":
                    case "pf":
                        letter.service.productCode = "COM";
                        break;
                    case "be":
                    case "ch":
                        break;
                    default:
                        // Any other destination under DOM becomes DOS, which the next block
                        // re-checks straight away.
                        letter.service.productCode = "DOS";
                        break;
                }
            }
            if (letter.service.productCode.Trim().ToLower() == "dos")
            {
                switch (code)
                {
                    case "fr":
                        break;
                    case "gp":
                    case "mq":
                    case "gf":
                    case "re":
                    case "yt":
                    case "g2":
                    case "bl":
                    case "g3":
                    case "wf":
                    case "pf":
                    case "pm":
                    case "nc":
                    case "tf":
                        letter.service.productCode = "CDS";
                        letter.parcel.ftd = 1;
                        break;
                    case "de":
                    case "at":
                    case "be":
                    case "bg":
                    case "cy":
                    case "hr":
                    case "dk":
                    case "es":
                    case "ee":
                    case "fi":
                    case "u1":
                    case "gr":
                    case "hu":
                    case "ie":
                    case "is":
                    case "it":
                    case "lv":
                    case "lt":
                    case "lu":
                    case "mt":
                    case "no":
                    case "nl":
                    case "pl":
                    case "pt":
                    case "cz":
                    case "ro":
                    case "sk":
                    case "si":
                    case "se":
                    case "ch":
                        break;
                    default:
                        // DOS to a country outside the listed groups, such as "us", becomes COLI.
                        letter.service.productCode = "COLI";
                        break;
                }
            }
        }

        public void Check()
        {
            // Customs detection depends only on the country, so its place before CheckService does
            // not matter. CheckService must run before the insurance rule so that the rule sees
            // the final product code.
            AutoDetectCustoms();
            CheckService(letter.addressee.address.countryCode);
            // DOM always clears insurance, DOS keeps it only for "fr", and any other product keeps
            // its value. For example, DOS to "de" with 5000 becomes 0.
            if (letter.parcel.insuranceValue > 0)
            {
                switch (letter.service.productCode.Trim().ToLower())
                {
                    case "dom":
                        letter.parcel.insuranceValue = 0;
                        return;
                    case "dos": break;
                    default:
                        return;
                }

                if (letter.addressee.address.countryCode.Trim().ToLower() != "fr")
                    letter.parcel.insuranceValue = 0;
            }
        }
    }
}
