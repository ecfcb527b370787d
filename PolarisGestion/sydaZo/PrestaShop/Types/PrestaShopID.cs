/*
 * Wraps an ID kept as raw text, with empty and zero tests for callers.
 */
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    // Id
    public class PrestaShopID : PrestaShopBaseType
    {
        public string Value = null;

        // Indique une valeur vide
        public bool IsEmpty { get { return Value == null || Value == ""; } }
        // Indique une valeur 0
        public bool IsZero { get { return Value == null || Value == "" || Value == "0"; } }

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            Value = readingNode.InnerText;
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteValue(Value);
        }

        public override HashSized ComputeHash()
        {
            // FromString skips null and empty strings, so both give the SHA1 of no data with
            // Length 0 and compare equal; "0" hashes differently.
            return HashSized.FromString(Value);
        }

        public override string ToString()
        {
            // Returns null when no value has been set or loaded.
            return Value;
        }
    }
}
