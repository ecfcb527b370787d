/*
 * Holds one text per language ID, exchanged as language elements that carry an id attribute and
 * CDATA text. GetValue and SetValue work on the in-memory dictionary, and loading replaces it
 * wholesale from the message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    // Accès à une chaine de text
    public class PrestaShopLocalizedString : PrestaShopBaseType
    {
        private Dictionary<int, string> Values = new Dictionary<int, string>();

        /// <summary>
        /// A language with no entry reads as an empty string instead of failing.
        /// </summary>
        public string GetValue(int langId)
        {
            if (Values.ContainsKey(langId))
            {
                return Values[langId];
            }
            return "";
        }

        /// <summary>
        /// Adds or overwrites, so each language ID holds at most one text.
        /// </summary>
        public void SetValue(int langId, string value)
        {
            if (Values.ContainsKey(langId))
            {
                Values[langId] = value;
            }
            else
            {
                Values.Add(langId, value);
            }
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            // Only the texts are hashed, in dictionary enumeration order. Language IDs are not
            // part of the hash, and HashSized skips empty texts.
            foreach (string str in Values.Values)
                hashSized.Add(str);
            hashSized.Finish();
            return hashSized;
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            foreach (KeyValuePair<int, string> pair in Values)
            {
                xmlWriter.WriteStartElement("language");
                xmlWriter.WriteAttributeString("id", pair.Key.ToString());
                xmlWriter.WriteCData(pair.Value);
                xmlWriter.WriteEndElement();
            }
        }

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            // The dictionary is cleared first, so languages absent from the message are dropped.
            Values.Clear();
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        if (children.LocalName.ToLower() == "language")
                        {
                            XmlNode foundLangId = children.Attributes.GetNamedItem("id");
                            if (foundLangId != null)
                            {
                                // Convert.ToInt32 throws on a non-numeric id. Language elements
                                // without an id attribute are skipped, and a repeated id keeps the
                                // last text.
                                int langId = Convert.ToInt32(foundLangId.Value);
                                if (Values.ContainsKey(langId))
                                    Values[langId] = children.InnerText;
                                else
                                    Values.Add(langId, children.InnerText);
                            }
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // Returns the first non-empty text in enumeration order, or an empty string when there
            // is none.
            foreach (string str in Values.Values)
                if (str != null && str != "")
                    return str;
            return "";
        }
    }
}
