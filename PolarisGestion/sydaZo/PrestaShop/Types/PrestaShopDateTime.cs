/*
 * Wraps a date field. The raw text received is kept in StringValue and the parsed date in Value,
 * and the year is used to tell whether the date was ever set.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;
using System.Globalization;

namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopDateTime : PrestaShopBaseType
    {
        public string StringValue = null;
        public DateTime Value = new DateTime(1800,1,1);

        public bool IsEmpty
        {
            get
            {
                // Si la date est initialisée à 0
                DateTime val = Value;
                // Any year before 2000 counts as empty. This covers the initial Value and also the
                // DateTime.MinValue that a failed parse leaves behind.
                if (val.Year < 2000)
                    return true;
                else
                    return false;
            }
        }

        public bool IsZero { get { return IsEmpty; } }

        public static DateTime ConvertFromPrestaShopFormat(string txt)
        {
            DateTime val = new DateTime(1800,1,1);
            // When parsing fails, TryParse sets val to DateTime.MinValue and overwrites its
            // initial value, so unreadable text gives year 1 and reads as empty.
            DateTime.TryParse(txt, System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None, out val);
            return val;
        }

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            StringValue = readingNode.InnerText;
            DateTime.TryParse(readingNode.InnerText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out Value);
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            // Sent as CDATA in the invariant yyyy-MM-dd HH:mm:ss form, so fractions of a second
            // are dropped.
            xmlWriter.WriteCData(Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Uses the 8 raw bytes of Ticks without SHA1, giving Length 8. StringValue plays no
            // part, so only a change in Value marks the field as modified.
            hashSized.Hash = BitConverter.GetBytes(this.Value.Ticks);
            hashSized.Length = hashSized.Hash.Length;
            return hashSized;
        }

        public override string ToString()
        {
            return Value.ToShortDateString() + " " + Value.ToLongTimeString();
        }
    }
}
