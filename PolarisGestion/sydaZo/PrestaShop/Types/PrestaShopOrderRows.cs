/*
 * Reads the product rows of an order into a list of Row records that callers enumerate. Each row
 * carries its id, product and combination IDs, quantity and price, each parsed from a child
 * element. The type only reads: it writes nothing and produces a constant hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    // Données de produits à la vente
    public class PrestaShopOrderRows : PrestaShopBaseType, IEnumerable<PrestaShopOrderRows.Row>
    {
        // Une ligne
        public class Row
        {
            // Id
            public string Id = null;
            // ProdId
            public string ProductId = "";
            // CombId
            public string CombinaisonId = "";
            // Qty
            public int Qty = 0;
            // Prix
            public decimal PVTTC = 0;
        }

        /// <summary>
        /// OnLoadFrom is the only code here that adds rows.
        /// </summary>
        private readonly List<Row> Values = new List<Row>();

        // Compte de lignes
        public int Count { get { return Values.Count; } }


        protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            // Cleared first, so each load replaces the rows of any earlier one.
            Values.Clear();
            if (readingNode.HasChildNodes)
            {
                foreach (XmlNode children in readingNode.ChildNodes)
                {
                    if (children.NodeType == XmlNodeType.Element)
                    {
                        if (children.LocalName.ToLower() == "order_row")
                        {
                            Row row = new Row();

                            XmlNode found = XmlUtils.XmlFindChild(children, "id");
                            if (found != null && found.InnerText != "")
                                row.Id = found.InnerText;
                            // A row without a non-empty id is dropped entirely. On a kept row,
                            // missing or empty fields keep their defaults: an empty string for the
                            // IDs and 0 for quantity and price.
                            if (row.Id != null)
                            {
                                found = XmlUtils.XmlFindChild(children, "product_id");
                                if (found != null && found.InnerText != "")
                                    row.ProductId = found.InnerText;
                                found = XmlUtils.XmlFindChild(children, "product_attribute_id");
                                if (found != null && found.InnerText != "")
                                    row.CombinaisonId = found.InnerText;
                                found = XmlUtils.XmlFindChild(children, "product_quantity");
                                // Int32.Parse throws on a non-integer quantity such as 1.5, and
                                // the rows read before it stay in the list.
                                if (found != null && found.InnerText != "")
                                    row.Qty = Int32.Parse(found.InnerText);
                                found = XmlUtils.XmlFindChild(children, "product_price");
                                // The price is parsed in invariant culture, with a dot as the
                                // decimal separator, so 12.50 reads as 12.5.
                                if (found != null && found.InnerText != "")
                                    row.PVTTC = Decimal.Parse(found.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                Values.Add(row);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes nothing, so rows are never sent back.
        /// </summary>
        protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
        }

        public override HashSized ComputeHash()
        {
            // Always the empty hash with Length 0, so the rows are never seen as modified.
            HashSized hashSized = new HashSized();
            hashSized.Finish();
            return hashSized;
        }


        public IEnumerator<Row> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
