/*
 * Exports each colour variant (critmod) as one value of the « Niveaux » variant attribute. Requete
 * builds its label from its four levels. Exporte passes that label to the shared EProductOption,
 * which finds or creates the attribute and the value, and maps the critmod to the value's
 * PrestaShop id.
 */
using System.Collections.Generic;
using System.Globalization;
using LoadResources;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Niveaux jumelés : les niveaux 1 à 4 d'une déclinaison couleur (critmod) forment ensemble une seule valeur
	/// (« Bleu - Coton ») de l'attribut « Niveaux » des déclinaisons, correspondance « niveaux_jumeles » par
	/// critmod.
	/// </summary>
	public class ENiveauJumeles : PrestaShopExporter
	{
		/// <summary>Sorte de l'attribut « Niveaux » dans EProductOption (après Taille et Niveau 1 à 4).</summary>
		private const long SorteNiveaux = 6;

		public ENiveauJumeles(PrestaShopWebService webService)
			: base(webService, "niveaux_jumeles", "niveaux_jumeles", "niveaux jumelés")
		{
		}

		protected override string Requete()
		{
			List<string> libelles = new List<string>();
			// tl is the latest change among the critmod and every joined level row, so renaming a
			// level re-exports the critmod.
			List<string> modifications = new List<string> { "c.t_lastmodif" };
			List<string> jointures = new List<string>();
			for (int rang = 1; rang <= 4; ++rang)
			{
				// A level set to ENiveau.Aucun gives NULL, and CONCAT_WS skips it. The site label
				// wins over the base label, and blank labels count as absent. For example, levels
				// Bleu, none, Coton, none give « Bleu - Coton ».
				libelles.Add(string.Format(CultureInfo.InvariantCulture, "CASE WHEN c.no_niveau{0} = {1} THEN NULL ELSE COALESCE(NULLIF(TRIM(s{0}.libelle), ''), NULLIF(TRIM(n{0}.libelle), '')) END", rang, ENiveau.Aucun));
				modifications.Add(string.Format(CultureInfo.InvariantCulture, "n{0}.t_lastmodif, s{0}.t_lastmodif", rang));
				jointures.Add(string.Format(CultureInfo.InvariantCulture, @"LEFT JOIN niveau{0} AS n{0} ON (n{0}.no_niveau{0} = c.no_niveau{0})
					LEFT JOIN si_niveau{0} AS s{0} ON (s{0}.no_niveau{0} = c.no_niveau{0} AND s{0}.no_si_site = {1} AND s{0}.quarantaine = 0)", rang, _WebService.Configuration.NoSite));
			}
			return string.Format(@"SELECT c.no_critmod AS no, GREATEST({0}) AS tl, c.quarantaine AS retire,
					CONCAT_WS(' - ', {1}) AS libelle
				FROM critmod AS c
				{2}", string.Join(", ", modifications), string.Join(", ", libelles), string.Join("\n", jointures));
		}

		protected override void Exporte(Ligne ligne)
		{
			string libelle = NomPropre(ligne.Texte("libelle"));
			// A critmod with no named level gets neither a value nor a mapping.
			if (libelle == "")
				return;
			EProductOption options = _WebService.ProductOptionExporter;
			string attribut = options.Attribut(SorteNiveaux, LoadPack.Translate("Niveaux"));
			Mappage.Set(Ctx, ligne.No, options.Valeur(attribut, libelle));
		}
	}
}
