/*
 * Holds the associations of a customer, which here is a single list of group IDs kept inside a
 * groups wrapper.
 */
using System;
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopCustomerAssociations : PrestaShopBaseType
    {
        // Groups
        public readonly PrestaShopIDList Groups = new PrestaShopIDList("group");

        /// <summary>
        /// Only a child named groups, in any case, is loaded; without one, Groups keeps its earlier
        /// IDs.
        /// </summary>
        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        if (children.LocalName.ToLower() == "groups")
                        {
                            Groups.LoadFrom(webService, propAttribute, children);
                        }
                    }
                }
            }
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("groups");
            Groups.WriteTo(webService, propAttribute, xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Wraps the list's 20-byte SHA1 digest in a new hash of Length 20, which changes only when
        /// the group IDs change.
        /// </summary>
        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            hashSized.Add(Groups.ComputeHash().Hash); hashSized.Finish();
            return hashSized;
        }
    }
}
