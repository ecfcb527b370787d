namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Collections Polaris (collection) : valeurs de la caractéristique « Collection », correspondance « collections ».
	/// </summary>
	public class EInfosEtenduesCollection : EInfosEtenduesValeurs
	{
		/// <summary>
		/// Values go under the feature mapped as number 1 (Collection).
		/// </summary>
		public EInfosEtenduesCollection(PrestaShopWebService webService)
			: base(webService, EInfosEtendues.Collection, "collections", "collections")
		{
		}

		protected override string Requete()
		{
			return @"SELECT co.no_collection AS no, co.t_lastmodif AS tl, co.quarantaine AS retire, co.libelle
				FROM collection AS co";
		}
	}
}
