/*
 * Reads the order_rows block of an order into OrderRows; nothing is written back and the hash
 * never varies.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;
namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopOrderAssociations : PrestaShopBaseType
    {
        // OrderRows
        public readonly PrestaShopOrderRows OrderRows = new PrestaShopOrderRows();

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        // Children other than order_rows are ignored, and OrderRows.LoadFrom
                        // clears its rows before reading.
                        if (children.LocalName.ToLower() == "order_rows")
                        {
                            OrderRows.LoadFrom(webService, propAttribute, children);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes nothing, so no associations are sent for an order.
        /// </summary>
        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Always finishes an empty hash, the SHA1 of no data with Length 0, so every instance
        /// hashes alike and HasBeenModified stays false.
        /// </summary>
        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            hashSized.Finish();
            return hashSized;
        }
    }
}
