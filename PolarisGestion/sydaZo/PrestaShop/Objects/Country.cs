using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Pays PrestaShop (countries), lu seulement : le pont ne crée pas de pays.
	/// </summary>
	public class Country : PrestaShopResource
	{
		/// <summary>Code ISO 3166-1 alpha-2 (FR, BE…).</summary>
		[PrestaShop("iso_code")]
		public PrestaShopString IsoCode = new PrestaShopString();

		/// <summary>
		/// Only iso_code is declared. When a read country is stored, its other elements are sent
		/// back exactly as read.
		/// </summary>
		public Country(PrestaShopWebService webService)
			: base(webService, "countries", "country")
		{
		}
	}
}
