/*
 * Holds the tax IDs of an order line, kept inside a taxes wrapper whose items are tax elements.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;
namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopOrderDetailAssociations : PrestaShopBaseType
    {
        // TaxesID
        public readonly PrestaShopIDList TaxesID = new PrestaShopIDList("tax");

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        // Only a taxes child is loaded; if it is absent, TaxesID keeps its earlier
                        // IDs.
                        if (children.LocalName.ToLower() == "taxes")
                        {
                            TaxesID.LoadFrom(webService, propAttribute, children);
                        }
                    }
                }
            }
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            // The wrapper is written even when the list is empty.
            xmlWriter.WriteStartElement("taxes");
            TaxesID.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();

        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Wraps the list's 20-byte digest in a new hash of Length 20, so the field reads as
            // modified whenever the tax IDs differ from those last loaded.
            hashSized.Add(TaxesID.ComputeHash().Hash);
            hashSized.Finish();
            return hashSized;
        }
    }
}
