/*
 * Declares the supplier resource with its name and active flag. The flag defaults to true, so
 * Store sends it in the POST and a new supplier is created active.
 */
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Fournisseur PrestaShop (suppliers).
	/// </summary>
	public class Supplier : PrestaShopResource
	{
		[PrestaShop("name")]
		public PrestaShopString Name = new PrestaShopString();
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool(true);

		public Supplier(PrestaShopWebService webService)
			: base(webService, "suppliers", "supplier")
		{
		}
	}
}
