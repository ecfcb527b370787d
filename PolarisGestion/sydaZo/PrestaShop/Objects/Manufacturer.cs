/*
 * Maps a PrestaShop brand with its name and active flag.
 */
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Marque (fabricant) PrestaShop (manufacturers).
	/// </summary>
	public class Manufacturer : PrestaShopResource
	{
		[PrestaShop("name")]
		public PrestaShopString Name = new PrestaShopString();
		/// <summary>
		/// A brand created here starts active.
		/// </summary>
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool(true);

		public Manufacturer(PrestaShopWebService webService)
			: base(webService, "manufacturers", "manufacturer")
		{
		}
	}
}
