/*
 * Holds one postal address in the field layout of the Colissimo label request. The constructor
 * maps the caller's address parts onto the four numbered lines and normalises the company name and
 * the country code.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class Address
    {
        public string companyName;
        public string lastName;
        public string firstName;
        public string line0;
        public string line1;
        public string line2;
        public string line3;
        public string countryCode;
        public string city;
        public string zipCode;
        public string phoneNumber;
        public string mobileNumber;
        public string doorCode1;
        public string doorCode2;
        public string email;
        public string intercom;
        /// <summary>
        /// The constructor always assigns language from its own parameter, which also defaults to
        /// "FR", so this initialiser is replaced on every construction.
        /// </summary>
        public string language = "FR";

        public Address(string companyName, string lastName, string firstName, string countryCode,
                         string addressLine, string zipCode, string etageEscalierAppt = null, string batimentResidence = null, string lieudit = null,
                         string city = null, string phoneNumber = null, string mobileNumber = null,
                         string doorCode1 = null, string doorCode2 = null,
                         string email = null, string intercom = null,
                         string language = "FR")
        {
            // An empty company name becomes null, while every other string field is stored exactly
            // as passed, empty or not.
            this.companyName = companyName == "" ? null : companyName;
            this.lastName = lastName;
            this.firstName = firstName;
            // Line mapping: floor, stair or apartment goes to line0, building or residence to
            // line1, the street line to line2 and the locality to line3.
            this.line0 = etageEscalierAppt;
            this.line1 = batimentResidence;
            this.line2 = addressLine;
            this.line3 = lieudit;
            // Country code is upper-cased, for example "fr" becomes "FR". Null stays null, which
            // CmdGenerateLabel.Check cannot handle because it calls Trim on it.
            this.countryCode = countryCode != null ? countryCode.ToUpper() : null;
            this.city = city;
            this.zipCode = zipCode;
            this.phoneNumber = phoneNumber;
            this.mobileNumber = mobileNumber;
            this.doorCode1 = doorCode1;
            this.doorCode2 = doorCode2;
            this.email = email;
            this.intercom = intercom;
            this.language = language;
        }
    }
}
