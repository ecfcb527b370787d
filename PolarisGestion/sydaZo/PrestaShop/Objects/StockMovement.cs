using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Mouvement de stock PrestaShop 1.4 (stock_movements) : une quantité ajoutée (ou retirée si négative) au
	/// stock d'un produit ou d'une déclinaison.
	/// </summary>
	public class StockMovement : PrestaShopResource
	{
		/// <summary>Déclinaison ; 0 : le produit sans déclinaison.</summary>
		[PrestaShop("id_product_attribute")]
		public PrestaShopID CombinationID = new PrestaShopID() { Value = "0" };
		[PrestaShop("id_product")]
		public PrestaShopID ProductID = new PrestaShopID();
		/// <summary>Motif du mouvement (stock_movement_reasons).</summary>
		[PrestaShop("id_stock_mvt_reason")]
		public PrestaShopID MvtReasonID = new PrestaShopID();
		/// <summary>
		/// A difference, not a level: _SyncStocksV4 sends Polaris stock minus PrestaShop stock,
		/// e.g. 7 - 10 = -3 to go from 10 to 7.
		/// </summary>
		[PrestaShop("quantity")]
		public PrestaShopQty Quantity = new PrestaShopQty();

		public StockMovement(PrestaShopWebService webService)
			: base(webService, "stock_movements", "stock_movement")
		{
		}
	}
}
