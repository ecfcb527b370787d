namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Sous-familles Polaris (sous_famille, avec leur famille et leur rayon) : valeurs « rayon / famille /
	/// sous-famille » de la caractéristique « Rayon », correspondance « rfs ».
	/// </summary>
	public class EInfosEtenduesRFS : EInfosEtenduesValeurs
	{
		public EInfosEtenduesRFS(PrestaShopWebService webService)
			: base(webService, EInfosEtendues.RFS, "rfs", "rayons / familles / sous-familles")
		{
		}

		protected override string Requete()
		{
			// NULLIF makes blank labels NULL and CONCAT_WS skips them; for example, "Femme", a
			// blank family and "Robes" give "Femme / Robes".
			return @"SELECT sf.no_sous_famille AS no, GREATEST(sf.t_lastmodif, f.t_lastmodif, r.t_lastmodif) AS tl, sf.quarantaine AS retire,
					CONCAT_WS(' / ', NULLIF(TRIM(r.libelle), ''), NULLIF(TRIM(f.libelle), ''), NULLIF(TRIM(sf.libelle), '')) AS libelle
				FROM sous_famille AS sf
				LEFT JOIN famille AS f ON (f.no_famille = sf.no_famille)
				LEFT JOIN rayon AS r ON (r.no_rayon = f.no_rayon)";
		}
	}
}
