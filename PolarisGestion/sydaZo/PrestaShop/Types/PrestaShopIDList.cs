/*
 * Holds the IDs of one association, exchanged as repeated elements that each carry an id child.
 * The mutators can be locked as read-only. The optional second element name is accepted only when
 * reading. Change detection hashes a sorted copy, so reordering alone does not count as a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using sydaZo.PrestaShop.Objects;
using RepCommon;

namespace sydaZo.PrestaShop.Types
{
    public class PrestaShopIDList : PrestaShopBaseType, IEnumerable<string>
    {
        public int Count { get { return Values.Count; } }
        public string this[int index] { get { return Values[index]; } }

        /// <summary>
        /// Duplicates can occur, since loading keeps every matched element and only AssureValue
        /// checks before adding.
        /// </summary>
        private readonly List<string> Values = new List<string>();
        private string _ElementName = "";
        private string _ElementNameBis = null;
        /// <summary>
        /// When set, DeleteValues, AssureValue, ReplaceValues and Empty throw, but Reset and
        /// loading from XML can still change the list.
        /// </summary>
        private readonly bool _ReadOnly = false;

        // Constructeur
        public PrestaShopIDList(string elementName, string elementNameBis = null, bool r_only = false)
        {
            _ElementName = elementName;
            _ElementNameBis = elementNameBis;
            _ReadOnly = r_only;
        }

        // Clone la valeur non readonly
        public PrestaShopIDList CloneNotReadOnly()
        {
            // The copy keeps both element names but is always writable. Its origin hash starts
            // unset, so its first HasBeenModified check takes the current values as the origin and
            // reports false.
            PrestaShopIDList result = new PrestaShopIDList(_ElementName, _ElementNameBis, false);
            foreach (string val in Values)
                result.Values.Add(val);
            return result;
        }

        // Supression des IDs
        // @parameter IDs
        public void DeleteValues(params string[] values)
        {
            if (_ReadOnly)
                throw new Exception("Vous ne pouvez pas modifier ce champ !");
            if (values != null)
            {
                foreach (string binding in values)
                {
                    // List.Remove drops only the first occurrence, so a value held twice remains
                    // once.
                    Values.Remove(binding);
                }
            }
        }

        // Assure la présence d'une value
        // @parameter ID
        public void AssureValue(string value)
        {
            if (_ReadOnly)
                throw new Exception("Vous ne pouvez pas modifier ce champ !");
            // Adds the value only if it is absent, so a second call with the same ID keeps a
            // single entry.
            if (!Values.Contains(value))
                Values.Add(value);
        }

        // Test la présence de la value
        // @parameter ID
        public bool Contains(string value)
        {
            return Values.Contains(value);
        }

        // Remplace avec des values
        // @parameter IDs
        // @parameter strict N'utilise la List pas défaut comme dataSource
        public void ReplaceValues(IEnumerable<string> values, bool strict = false)
        {
            if (_ReadOnly)
                throw new Exception("Vous ne pouvez pas modifier ce champ !");
            if (values == null)
            {
                Values.Clear();
                return;
            }
            // Without strict, the list is rebuilt only when the contents differ. With current
            // [1,2] and new [2,1], nothing changes and the order stays [1,2]. With new [1,1], the
            // counts match but 2 is missing, so the list is replaced.
            bool replace = true;
            if (strict == false)
            {
                replace = false;
                int nbValue2Complexe = 0;
                // The count stops at the first new value not already held, but replace is already
                // true by then, so the partial count has no effect.
                foreach (string newVal in values)
                {
                    nbValue2Complexe++;
                    if (!Values.Contains(newVal))
                    {
                        replace = true;
                        break;
                    }
                }
                if (nbValue2Complexe != Values.Count || Values.Any(v => !values.Contains(v)))
                {
                    replace = true;
                }
            }
            if (replace == true)
            {
                Values.Clear();
                foreach (string value in values)
                    Values.Add(value);
            }
        }

        // Vide la liste
        public void Empty()
        {
            if (_ReadOnly)
                throw new Exception("Vous ne pouvez pas modifier ce champ !");
            Values.Clear();
        }


        // Effectue une reinitialisation par défaut
        public void Reset()
        {
            // Bypasses the read-only lock and stores the empty list's hash as the origin, so the
            // list then reports no modification.
            Values.Clear();
            RecomputeHash();
        }

        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            Values.Clear();
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode node in readingNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // The node name is lowercased but the stored names are not, so they must
                        // be given in lowercase to match. Items without a non-empty id child are
                        // skipped.
                        if (node.LocalName.ToLower() == _ElementName || (_ElementNameBis != null && node.LocalName.ToLower() == _ElementNameBis))
                        {
                            XmlNode foundID = XmlUtils.XmlFindChild(node, "id");
                            if (foundID != null && foundID.InnerText != "")
                                Values.Add(foundID.InnerText);
                        }
                    }
                }
            }
        }

        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            // Writes items under _ElementName only, never under the alternate name, and skips null
            // or empty entries.
            foreach (string value in Values)
            {
                if (value != null && value != "")
                {
                    xmlWriter.WriteStartElement(_ElementName);
                    xmlWriter.WriteElementString("id", value);
                    xmlWriter.WriteEndElement();
                }
            }
        }

        public override HashSized ComputeHash()
        {
            HashSized hashSized = new HashSized();
            if (Values != null)
            {
                // List should be sorted
                List<string> computedList = new List<string>(Values);
                // Sorting a copy makes [5,12] and [12,5] hash alike while leaving the stored order
                // untouched. Values are added without separators, and HashSized ignores empty
                // ones.
                computedList.Sort();
                
                foreach (string value in computedList)
                {
                    hashSized.Add(value);
                }
            }
            hashSized.Finish();
            return hashSized;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        public override string ToString()
        {
            if (Values != null)
                return RepCommon.StringSQL.GenerationIN(Values);
            return "(vide)";
        }
    }
}
