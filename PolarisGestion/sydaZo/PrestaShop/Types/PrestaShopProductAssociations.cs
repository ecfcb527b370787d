/*
 * Groups the association lists of a product: categories, tags, combinations and images. All four
 * are read from the message, but only categories and tags are written back and hashed. The
 * combinations list is read-only and accepts either combination or combinations as its item tag.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;
namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopProductAssociations : PrestaShopBaseType
    {
        // CategoriesID
        public readonly PrestaShopIDList CategoriesID   = new PrestaShopIDList("category");
        // TagsID
        public readonly PrestaShopIDList TagsID         = new PrestaShopIDList("tag");
        // CombinationsID
        public readonly PrestaShopIDList CombinationsID = new PrestaShopIDList("combination", "combinations", true);
        // ImagesID
        public readonly PrestaShopIDList ImagesID       = new PrestaShopIDList("image");

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        // Each known wrapper reloads its own list, which also resets that list's
                        // origin hash; wrappers absent from the message leave their list as it
                        // was.
                        switch (children.LocalName.ToLower())
                        {
                            case "categories":
                                CategoriesID.LoadFrom(webService, propAttribute, children);
                                break;
                            case "tags":
                                TagsID.LoadFrom(webService, propAttribute, children);
                                break;
                            case "combinations":
                                CombinationsID.LoadFrom(webService, propAttribute, children);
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
        /// Combinations and images are not written, so changes to ImagesID are never sent through
        /// this type.
        /// </summary>
        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("categories");
            CategoriesID.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("tags");
            TagsID.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Only categories and tags contribute, giving Length 40 from two 20-byte digests, so
            // edits to images or combinations do not mark the product as modified.
            hashSized.Add(CategoriesID.ComputeHash().Hash);
            hashSized.Add(TagsID.ComputeHash().Hash);

            hashSized.Finish();

            return hashSized;
        }
    }
}
