/*
 * Exports three fixed product features (Collection, Saison, Rayon) to PrestaShop. The query builds
 * three constant rows with translated names, and each row is mapped to a feature of the same name
 * or to a newly created one.
 */
using LoadResources;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Informations détaillées des produits : les caractéristiques PrestaShop (product_features) « Collection »,
	/// « Saison » et « Rayon », dont EInfosEtenduesCollection, EInfosEtenduesSaison et EInfosEtenduesRFS exportent
	/// les valeurs ; correspondance « infos_etendues » (1, 2, 3). Une caractéristique de même nom est reprise.
	/// </summary>
	public class EInfosEtendues : PrestaShopExporter
	{
		internal const long Collection = 1;
		internal const long Saison = 2;
		internal const long RFS = 3;

		public EInfosEtendues(PrestaShopWebService webService)
			: base(webService, "infos_etendues", "infos_etendues", "caractéristiques")
		{
		}

		protected override string Requete()
		{
			// Single quotes are doubled so that translated names stay valid SQL literals. Retire
			// is always 0, so these rows are never retired.
			return string.Format(@"SELECT v.no, NULL::timestamp AS tl, 0 AS retire, v.libelle
				FROM (VALUES ({0}::bigint, '{1}'), ({2}, '{3}'), ({4}, '{5}')) AS v (no, libelle)",
				Collection, LoadPack.Translate("Collection").Replace("'", "''"), Saison, LoadPack.Translate("Saison").Replace("'", "''"), RFS, LoadPack.Translate("Rayon").Replace("'", "''"));
		}

		protected override void Exporte(Ligne ligne)
		{
			string nom = ligne.Texte("libelle");
			ProductFeature caracteristique = new ProductFeature(_WebService);
			// A feature that is already mapped is kept as it is, even if its translated name
			// changed.
			if (caracteristique.Load(Mappage.Interne2Externe(Ctx, ligne.No)))
				return;
			string trouvee = null;
			caracteristique.ForEach(delegate
			{
				// Only the first feature whose name matches, ignoring case, is reused.
				if (trouvee == null && EgalSansCasse(caracteristique.Name.GetValue(Langue), nom))
					trouvee = caracteristique.ID;
			});
			if (trouvee == null)
			{
				caracteristique = new ProductFeature(_WebService);
				caracteristique.Name.SetValue(Langue, nom);
				caracteristique.Store();
				trouvee = caracteristique.ID;
			}
			Mappage.Set(Ctx, ligne.No, trouvee);
		}
	}
}
