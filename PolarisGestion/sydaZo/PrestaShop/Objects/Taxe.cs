using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Taxe PrestaShop (taxes).
	/// </summary>
	public class Taxe : PrestaShopResource
	{
		/// <summary>Taux en pourcentage (20 pour 20 %).</summary>
		[PrestaShop("rate")]
		public PrestaShopFloat Rate = new PrestaShopFloat();

		/// <summary>
		/// RefreshTaxes divides Rate by 100 for its cache: 20 becomes 0.2.
		/// </summary>
		public Taxe(PrestaShopWebService webService)
			: base(webService, "taxes", "tax")
		{
		}
	}
}
