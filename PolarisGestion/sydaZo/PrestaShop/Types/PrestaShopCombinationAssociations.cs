/*
 * Holds the associations of a combination: one ID list of product option values and one of images,
 * each read from and written to its own wrapper element. The change hash is built from both lists.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;
namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopCombinationAssociations : PrestaShopBaseType
    {
        // ProductOptionsID
        public readonly PrestaShopIDList ProductOptionsID = new PrestaShopIDList("product_option_value");
        // ImagesID
        public readonly PrestaShopIDList ImagesID = new PrestaShopIDList("image");

        /// <summary>
        /// Each child element is routed by its lowercased name to the matching list. A missing
        /// wrapper leaves that list with its earlier content, and unknown elements are ignored.
        /// </summary>
        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        switch (children.LocalName.ToLower())
                        {
                            case "product_option_values":
                                ProductOptionsID.LoadFrom(webService, propAttribute, children);
                                break;
                            case "images":
                                ImagesID.LoadFrom(webService, propAttribute, children);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both wrappers are always written, so a list emptied locally is sent as an empty element.
        /// </summary>
        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("product_option_values");
            ProductOptionsID.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("images");
            ImagesID.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Chains the two 20-byte SHA1 digests of the lists into a new hash of Length 40, so a
        /// change in either list changes the result.
        /// </summary>
        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();

            hashSized.Add(ProductOptionsID.ComputeHash().Hash);
            hashSized.Add(ImagesID.ComputeHash().Hash);

            hashSized.Finish();

            return hashSized;
        }
    }
}
