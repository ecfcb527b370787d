using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Stock disponible PrestaShop 1.5 et suivants (stock_availables) : la quantité d'un produit ou d'une
	/// déclinaison dans une boutique.
	/// </summary>
	public class StockAvailable : PrestaShopResource
	{
		/// <summary>
		/// Written as an absolute level by _SyncStocksV5, not as a difference like StockMovement.
		/// </summary>
		[PrestaShop("quantity")]
		public PrestaShopQty Quantity = new PrestaShopQty();

		public StockAvailable(PrestaShopWebService webService)
			: base(webService, "stock_availables", "stock_available")
		{
		}
	}
}
