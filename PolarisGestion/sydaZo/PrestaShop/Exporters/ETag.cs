using System.Collections.Generic;
using System.Globalization;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Mots-clés : les thèmes Polaris (theme, libellé du site dans si_theme) deviennent des mots-clés PrestaShop
	/// (tags) dans la langue du site, correspondance « tags » ; un mot-clé de même nom est repris. Les produits
	/// reçoivent ceux des thèmes de leur modèle (thememodele).
	/// </summary>
	public class ETag : PrestaShopExporter
	{
		/// <summary>Les mots-clés PrestaShop de la langue par nom, lus une fois par passage.</summary>
		private Dictionary<string, string> _TagsParNom;

		public ETag(PrestaShopWebService webService)
			: base(webService, "tags", "tags", "mots-clés")
		{
		}

		protected override void Prepare()
		{
			_TagsParNom = null;
		}

		protected override string Requete()
		{
			return string.Format(@"SELECT t.no_theme AS no, GREATEST(t.t_lastmodif, s.t_lastmodif) AS tl, t.quarantaine AS retire,
					COALESCE(NULLIF(TRIM(s.libelle), ''), TRIM(t.libelle)) AS libelle
				FROM theme AS t
				LEFT JOIN si_theme AS s ON (s.no_theme = t.no_theme AND s.no_si_site = {0} AND s.quarantaine = 0)", _WebService.Configuration.NoSite);
		}

		protected override void Exporte(Ligne ligne)
		{
			// Tag names are cut to 32 characters. A theme whose label is empty after cleaning is
			// not exported and keeps any previous mapping.
			string nom = NomPropre(ligne.Texte("libelle"), 32);
			if (nom == "")
				return;
			string langue = Langue.ToString(CultureInfo.InvariantCulture);
			Tag tag = new Tag(_WebService);
			// A mapped tag in another language is not reused, so a change of site language leads
			// to a lookup by name in the new language.
			if (!tag.Load(Mappage.Interne2Externe(Ctx, ligne.No)) || tag.LangID.Value != langue)
			{
				// The name index is read once per pass (Prepare clears it) and updated with tags
				// created in this pass, so two themes with the same name share one tag.
				if (_TagsParNom == null)
				{
					Tag lu = new Tag(_WebService);
					_TagsParNom = IndexParNom(lu, () => lu.Name.Value, new FilterRange("id_lang", langue));
				}
				string id;
				tag = new Tag(_WebService);
				if (_TagsParNom.TryGetValue(nom, out id))
					tag.Load(id);
			}
			bool creation = tag.ID == null;
			Pose(tag.LangID, langue);
			Pose(tag.Name, nom);
			if (creation || Modifie(tag.LangID, tag.Name))
			{
				tag.Store();
				if (_TagsParNom != null)
					_TagsParNom[nom] = tag.ID;
			}
			Mappage.Set(Ctx, ligne.No, tag.ID);
		}
	}
}
