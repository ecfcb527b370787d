/*
 * Wraps an integer quantity that is read and written as plain XML text, with a change hash built
 * from its raw bytes.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    // Défini une valeur non null
    // Utilisable que par des int !!!!!!!! PHP -> perte de précision
    public class PrestaShopQty : PrestaShopBaseType
    {
        // Quantité
        public int Value = 0;

        public PrestaShopQty() { }
        /// <summary>
        /// Lets a field start from a chosen value instead of 0.
        /// </summary>
        public PrestaShopQty(int defaultValue)
        {
            Value = defaultValue;
        }

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            // Empty, missing or "0" text gives 0. Any other text goes to Convert.ToInt32, which
            // throws on decimal text such as 2.5.
            if (readingNode.InnerText == null || readingNode.InnerText == "0" || readingNode.InnerText == "")
                Value = 0;
            else
                Value = Convert.ToInt32(readingNode.InnerText);
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteValue(Value);
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Uses the 4 raw bytes of Value without SHA1, giving Length 4, so any change to the
            // integer changes the hash.
            hashSized.Hash = BitConverter.GetBytes(Value);
            hashSized.Length = hashSized.Hash.Length;
            return hashSized;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
