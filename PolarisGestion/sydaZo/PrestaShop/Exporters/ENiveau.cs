using System.Globalization;
using LoadResources;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Niveaux : les niveaux Polaris d'un rang (niveau1 à niveau4, libellé du site dans si_niveauN), qui distinguent
	/// les déclinaisons d'un modèle (couleur…), deviennent les valeurs de l'attribut « Niveau N » des déclinaisons,
	/// correspondance « niveauN ». Le niveau 16384 est « aucun » : il n'est pas exporté.
	/// </summary>
	public class ENiveau : PrestaShopExporter
	{
		/// <summary>Le numéro de niveau qui veut dire « aucun ».</summary>
		internal const long Aucun = 16384;

		private readonly int _Rang;

		public ENiveau(PrestaShopWebService webService, int rang)
			: base(webService, "niveau" + rang.ToString(CultureInfo.InvariantCulture), "niveau" + rang.ToString(CultureInfo.InvariantCulture), "niveaux " + rang.ToString(CultureInfo.InvariantCulture))
		{
			_Rang = rang;
		}

		protected override string Requete()
		{
			// A level is withdrawn when it is quarantined or is Aucun. An empty site label falls
			// back to the base label.
			return string.Format(@"SELECT n.no_niveau{0} AS no, GREATEST(n.t_lastmodif, s.t_lastmodif) AS tl,
					CASE WHEN n.quarantaine <> 0 OR n.no_niveau{0} = {1} THEN 1 ELSE 0 END AS retire,
					COALESCE(NULLIF(TRIM(s.libelle), ''), TRIM(n.libelle)) AS libelle
				FROM niveau{0} AS n
				LEFT JOIN si_niveau{0} AS s ON (s.no_niveau{0} = n.no_niveau{0} AND s.no_si_site = {2} AND s.quarantaine = 0)", _Rang, Aucun, _WebService.Configuration.NoSite);
		}

		protected override void Exporte(Ligne ligne)
		{
			string libelle = NomPropre(ligne.Texte("libelle"));
			// An empty label sets no mapping, so the variants have no value for this level.
			if (libelle == "")
				return;
			EProductOption options = _WebService.ProductOptionExporter;
			// Levels 1 to 4 use sorts 2 to 5, separate from SorteNiveaux (6) used for the joined
			// levels.
			string attribut = options.Attribut(1 + _Rang, LoadPack.StringFormat("Niveau {0}", _Rang));
			Mappage.Set(Ctx, ligne.No, options.Valeur(attribut, libelle));
		}
	}
}
