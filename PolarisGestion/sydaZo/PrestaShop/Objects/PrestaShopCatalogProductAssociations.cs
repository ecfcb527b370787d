using System.Collections.Generic;
using System.Xml;
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Associations d'un produit que l'exportation du catalogue écrit : catégories, mots-clés et caractéristiques
	/// (product_features : caractéristique et sa valeur). Les déclinaisons et les images sont lues seulement.
	/// Elles sont toujours réécrites, jamais recopiées telles que lues : PrestaShop remplacerait les déclinaisons et
	/// les images du produit par celles qu'il avait données à la lecture. ContenuModifie dit si leur contenu a changé.
	/// </summary>
	public class PrestaShopCatalogProductAssociations : PrestaShopBaseType
	{
		public readonly PrestaShopIDList CategoriesID = new PrestaShopIDList("category");
		public readonly PrestaShopIDList TagsID = new PrestaShopIDList("tag");
		public readonly PrestaShopIDList CombinationsID = new PrestaShopIDList("combination", "combinations", true);
		public readonly PrestaShopIDList ImagesID = new PrestaShopIDList("image");
		/// <summary>Valeur (product_feature_values) de chaque caractéristique (product_features) du produit.</summary>
		public readonly SortedDictionary<string, string> Features = new SortedDictionary<string, string>();

		/// <summary>
		/// Always true, so EcritCorps calls OnWriteTo instead of recopying the read element. That
		/// way combinations and images are never sent back.
		/// </summary>
		public override bool HasBeenModified
		{
			get { return true; }
		}

		/// <summary>Les catégories, mots-clés ou caractéristiques ont changé depuis la lecture.</summary>
		public bool ContenuModifie
		{
			get { return base.HasBeenModified; }
		}

		protected override void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
		{
			// Cleared first so a feature missing from this read does not survive from an earlier
			// one.
			Features.Clear();
			foreach (XmlNode children in readingNode.ChildNodes)
			{
				if (children.NodeType != XmlNodeType.Element)
					continue;
				// Names are compared in lower case. Other children, and non-element nodes, are
				// ignored.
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
					case "product_features":
						foreach (XmlNode feature in children.ChildNodes)
						{
							// A feature is kept only if it has an id child with non-empty text and
							// an id_feature_value child; otherwise it is dropped. If an id
							// repeats, the last value wins.
							XmlNode id = feature.NodeType == XmlNodeType.Element ? XmlUtils.XmlFindChild(feature, "id") : null;
							XmlNode valeur = id != null ? XmlUtils.XmlFindChild(feature, "id_feature_value") : null;
							if (valeur != null && id.InnerText.Trim() != "")
								Features[id.InnerText.Trim()] = valeur.InnerText.Trim();
						}
						break;
				}
			}
		}

		protected override void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
		{
			// Only categories, tags and product_features are written. CombinationsID and ImagesID
			// are loaded here but never leave this object.
			xmlWriter.WriteStartElement("categories");
			CategoriesID.WriteTo(webService, propAttribute, xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("tags");
			TagsID.WriteTo(webService, propAttribute, xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("product_features");
			// SortedDictionary makes the order follow the feature id strings, so the body and the
			// hash are the same for the same features whatever order they were read in.
			foreach (KeyValuePair<string, string> feature in Features)
			{
				xmlWriter.WriteStartElement("product_feature");
				xmlWriter.WriteElementString("id", feature.Key);
				xmlWriter.WriteElementString("id_feature_value", feature.Value);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Combinations and images are left out, matching what OnWriteTo writes.
		/// </summary>
		public override HashSized ComputeHash()
		{
			HashSized hashSized = new HashSized();
			hashSized.Add(CategoriesID.ComputeHash().Hash);
			hashSized.Add(TagsID.ComputeHash().Hash);
			foreach (KeyValuePair<string, string> feature in Features)
				hashSized.Add(feature.Key + "=" + feature.Value + ";");
			hashSized.Finish();
			return hashSized;
		}
	}
}
