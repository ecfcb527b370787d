using System.Collections.Generic;
using System.Globalization;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Modèles : chaque modèle Polaris qui a des articles publiés au magasin de référence devient un produit
	/// PrestaShop (correspondance « produits », commune aux trois modes), dont EArticle écrit les déclinaisons. Un
	/// modèle sans article publié, ou en quarantaine, est retiré : son produit est désactivé.
	/// </summary>
	public class EModele : EProduitBase
	{
		public enum Mode
		{
			/// <summary>Tous les modèles, en produits à déclinaisons (méthode Strict).</summary>
			Normal,
			/// <summary>Les modèles d'un seul article, en produits sans déclinaison (méthode Natural).</summary>
			OneReferenceOnly,
			/// <summary>Les modèles de plusieurs articles, en produits à déclinaisons (méthode Natural).</summary>
			MultiReferenceOnly
		}

		private readonly Mode _Mode;

		/// <summary>
		/// All modes share the "produits" mapping, so a model keeps its product when it moves from
		/// one Natural mode to the other.
		/// </summary>
		public EModele(PrestaShopWebService webService, Mode mode)
			: base(webService, "produits", mode == Mode.Normal ? "produits" : mode == Mode.OneReferenceOnly ? "produits_uniques" : "produits_multiples",
				mode == Mode.Normal ? "modèles" : mode == Mode.OneReferenceOnly ? "modèles d'un article" : "modèles de plusieurs articles")
		{
			_Mode = mode;
		}

		/// <summary>
		/// Le numéro du produit PrestaShop du modèle, ou null s'il n'a pas été exporté.
		/// </summary>
		public string FindPrestaShopIDFor(long no_modele)
		{
			// An empty mapping value counts as not exported.
			string id = Mappage.Interne2Externe(Ctx, no_modele);
			return string.IsNullOrEmpty(id) ? null : id;
		}

		/// <summary>
		/// Donne au produit une déclinaison par défaut : la plus ancienne qui lui reste (aucune s'il n'en a plus).
		/// </summary>
		public static void SetDefaultCombination(PrestaShopWebService webService, Product product)
		{
			string premiere = null;
			// Ids are compared as numbers: "9" comes before "10".
			foreach (string declinaison in Declinaisons(webService, product.ID))
				if (premiere == null || long.Parse(declinaison, CultureInfo.InvariantCulture) < long.Parse(premiere, CultureInfo.InvariantCulture))
					premiere = declinaison;
			CatalogProduct detail = new CatalogProduct(webService);
			if (!detail.Load(product.ID))
				return;
			if (premiere != null)
			{
				Combination defaut = new Combination(webService);
				// Stored only if it is not already flagged as the default.
				if (defaut.Load(premiere) && !defaut.IsDefault.Value)
				{
					defaut.IsDefault.Value = true;
					defaut.Store();
				}
			}
			// Sans déclinaison, la déclinaison par défaut est vide (et non 0) : c'est ainsi que la synchronisation
			// des stocks reconnaît un produit sans déclinaison.
			if (premiere == null ? !detail.DefaultCombinationID.IsEmpty : detail.DefaultCombinationID.Value != premiere)
			{
				detail.DefaultCombinationID.Value = premiere ?? "";
				detail.Store();
			}
		}

		/// <summary>Les déclinaisons du produit, lues chez PrestaShop.</summary>
		private static List<string> Declinaisons(PrestaShopWebService webService, string produit)
		{
			List<string> declinaisons = new List<string>();
			webService.ReadValues("combinations", "combination", new string[] { "id" }, delegate (Dictionary<string, string> valeurs)
			{
				declinaisons.Add(valeurs["id"]);
			}, null, new IFilter[] { new FilterRange("id_product", produit) });
			return declinaisons;
		}

		protected override string Requete()
		{
			// An article counts only if it and its critmod are not quarantined, the site has not
			// unpublished it (no site row counts as published), and its size label is not blank or
			// ".". Collection and season come from the lowest-numbered active critmod.
			string requete = string.Format(@"SELECT m.no_modele AS no, GREATEST({0}, r.tl) AS tl,
					CASE WHEN m.quarantaine <> 0 OR COALESCE(r.nb, 0) = 0 THEN 1 ELSE 0 END AS retire,
					COALESCE(r.nb, 0) AS nb_references, m.no_modele, {1},
					(SELECT c1.no_collection FROM critmod AS c1 WHERE c1.no_modele = m.no_modele AND c1.quarantaine = 0 ORDER BY c1.no_critmod LIMIT 1) AS no_collection,
					(SELECT {2} FROM critmod AS c1 WHERE c1.no_modele = m.no_modele AND c1.quarantaine = 0 ORDER BY c1.no_critmod LIMIT 1) AS no_saison
				FROM modele AS m
				{3}
				LEFT JOIN LATERAL (SELECT
						COUNT(a.no_article) FILTER (WHERE a.quarantaine = 0 AND c.quarantaine = 0 AND COALESCE(sic.published, 1) <> 0 AND COALESCE(TRIM(lt.libelle), '') NOT IN ('', '.')) AS nb,
						GREATEST(MAX(c.t_lastmodif), MAX(sic.t_lastmodif), MAX(a.t_lastmodif), MAX(lt.t_lastmodif)) AS tl
					FROM critmod AS c
					LEFT JOIN si_critmod AS sic ON (sic.no_critmod = c.no_critmod AND sic.no_si_site = {4})
					LEFT JOIN article AS a ON (a.no_critmod = c.no_critmod AND a.no_magasin = {5})
					LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
					WHERE c.no_modele = m.no_modele) AS r ON TRUE",
				ModificationsModele, ColonnesModele, ColonneSaison("c1"), JointuresModele, _WebService.Configuration.NoSite, _WebService.Configuration.NoMagasinRef);
			switch (_Mode)
			{
				case Mode.OneReferenceOnly:
					// Withdrawn rows are kept in both Natural modes so each one can withdraw the
					// models it no longer owns.
					return "SELECT * FROM (" + requete + ") AS x WHERE x.nb_references = 1 OR x.retire = 1";
				case Mode.MultiReferenceOnly:
					return "SELECT * FROM (" + requete + ") AS x WHERE x.nb_references > 1 OR x.retire = 1";
				default:
					return requete;
			}
		}

		protected override void Exporte(Ligne ligne)
		{
			bool avecDeclinaisons = _Mode != Mode.OneReferenceOnly;
			CatalogProduct produit = ChargeProduit(ligne.No, ligne.Texte("code_modele"));
			bool creation = produit.ID == null;
			if (avecDeclinaisons)
			{
				// Les déclinaisons portent le code EAN13 et le prix entier de chaque article.
				Pose(produit.Ean13, "");
				if (!AOption(PrestaShopSyncOptions.DontManagePrice))
					produit.BasePrice.Value = 0m;
			}
			// BasePrice is checked here as well as the fields RemplitProduit fills.
			if (RemplitProduit(produit, ligne, NomPropre(ligne.Texte("libelle_modele")), ligne.Texte("code_modele")) || Modifie(produit.BasePrice))
				produit.Store();
			Mappage.Set(Ctx, ligne.No, produit.ID);

			// Un modèle passé d'un à plusieurs articles (ou l'inverse) change de forme : ses articles sont réécrits
			// tout de suite en déclinaisons (ou sur le produit), comme ceux d'un produit nouveau.
			List<string> declinaisons = Declinaisons(_WebService, produit.ID);
			if (!avecDeclinaisons && declinaisons.Count > 0)
				_WebService.ArticleExporter.RetireDeclinaisons(produit.ID, declinaisons);
			// For example, in Natural mode a model going from 1 to 3 articles reaches
			// MultiReferenceOnly with no combinations, so its articles are rewritten as
			// combinations now.
			if (creation || avecDeclinaisons != (declinaisons.Count > 0))
				_WebService.ArticleExporter.ExporteSelon("q.no_modele = " + ligne.No.ToString(CultureInfo.InvariantCulture));
		}

		protected override void Retire(Ligne ligne)
		{
			DesactiveProduit(ligne.No);
		}
	}
}
