using System.Collections.Generic;
using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Un produit (critmod : un modèle dans une déclinaison) tel qu'un site le vend, en lecture seule : avec ses articles,
	/// une ligne par taille, dans le magasin du site.
	/// </summary>
	public class InfosProduit
	{
		public readonly string NoCritmod;
		private readonly Dictionary<string, string> _Articles = new Dictionary<string, string>();

		private InfosProduit(string noCritmod)
		{
			NoCritmod = noCritmod;
		}

		/// <summary>
		/// Le produit de ce numéro et ses articles dans le magasin du site ; null si le produit ou son modèle n'existe
		/// pas ou a été supprimé.
		/// </summary>
		public static InfosProduit CreateFromNo(ProgressTraitment traitment, Pool pool, string noSite, string noCritmod)
		{
			long no;
			if (!long.TryParse(noCritmod, out no))
				return null;
			long site;
			// A non-numeric site is read as 0 instead of returning null.
			long.TryParse(noSite, out site);
			InfosProduit produit = null;
			// The left joins keep the product when the site's shop has no article for it, as one
			// row with a null size.
			new SQLDirectReader(pool, string.Format("SELECT c.no_critmod, a.no_libtaille, a.no_article FROM critmod AS c JOIN modele AS m ON (m.no_modele = c.no_modele) LEFT JOIN si_site AS s ON (s.no_si_site = {1}) LEFT JOIN article AS a ON (a.no_critmod = c.no_critmod AND a.no_magasin = s.no_magasin AND a.quarantaine = 0) WHERE c.no_critmod = {0} AND c.quarantaine = 0 AND m.quarantaine = 0", no, site))
				.OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
				{
					while (result.DataReader.Read())
					{
						reader.CancelCheck();
						// Built from the first row, so a product with no article is still
						// returned, with no sizes.
						if (produit == null)
							produit = new InfosProduit(result.DataReader.GetString(0));
						string noLibTaille = result.DataReader.GetString(1);
						// The first article met for a size wins; rows without an article have a
						// null size and are skipped.
						if (noLibTaille != null && !produit._Articles.ContainsKey(noLibTaille))
							produit._Articles.Add(noLibTaille, result.DataReader.GetString(2));
					}
				}).Execute(traitment);
			return produit;
		}

		/// <summary>
		/// L'article du produit dans cette taille, dans le magasin du site ; null si le magasin ne l'a pas.
		/// </summary>
		public string GetNoArticle(string noLibTaille)
		{
			string noArticle;
			// A null size returns null, since the dictionary would throw on a null key.
			return noLibTaille != null && _Articles.TryGetValue(noLibTaille, out noArticle) ? noArticle : null;
		}
	}
}
