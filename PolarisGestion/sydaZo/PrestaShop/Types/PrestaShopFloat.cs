/*
 * Wraps a decimal field that is parsed and written in invariant culture, with a change hash taken
 * at four decimals.
 */
using System.Xml;
using sydaZo.PrestaShop.Objects;
using System.Globalization;

namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopFloat : PrestaShopBaseType
    {
        // Value
        public decimal Value = 0;

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            // Empty, missing or "0" text gives 0. Any other text goes to decimal.Parse, which
            // throws on non-numeric input.
            if (readingNode.InnerText == null || readingNode.InnerText == "0" || readingNode.InnerText == "")
                Value = 0;
            else
                Value = decimal.Parse(readingNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteValue(Value.ToString(CultureInfo.InvariantCulture));
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Because the F4 text is hashed, 1.5 and 1.50 compare equal, and 1.23456 and 1.23459
            // both hash as 1.2346, so smaller changes are not seen as modifications.
            hashSized.Add(Value.ToString("F4", CultureInfo.InvariantCulture));
            hashSized.Finish();
            return hashSized;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
