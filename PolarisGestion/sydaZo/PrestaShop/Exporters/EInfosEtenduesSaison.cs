namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Saisons Polaris (saison) : valeurs de la caractéristique « Saison », correspondance « saisons ».
	/// </summary>
	public class EInfosEtenduesSaison : EInfosEtenduesValeurs
	{
		/// <summary>
		/// Values go under the feature mapped as number 2 (Saison).
		/// </summary>
		public EInfosEtenduesSaison(PrestaShopWebService webService)
			: base(webService, EInfosEtendues.Saison, "saisons", "saisons")
		{
		}

		protected override string Requete()
		{
			return @"SELECT sa.no_saison AS no, sa.t_lastmodif AS tl, sa.quarantaine AS retire, sa.libelle
				FROM saison AS sa";
		}
	}
}
