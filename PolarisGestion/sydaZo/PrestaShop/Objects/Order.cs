using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Commande PrestaShop (orders).
	/// </summary>
	public class Order : PrestaShopResource
	{
		/// <summary>État de la commande (order_states) ; le changer et enregistrer ajoute un historique.</summary>
		[PrestaShop("current_state")]
		public PrestaShopQty CurrentState = new PrestaShopQty();
		[PrestaShop("id_customer")]
		public PrestaShopID CustomerID = new PrestaShopID();
		/// <summary>
		/// The three dates are PrestaShopDateTime values. When an element is missing from a
		/// response, that field keeps the value of a new resource.
		/// </summary>
		[PrestaShop("date_add")]
		public PrestaShopDateTime DateAdd = new PrestaShopDateTime();
		[PrestaShop("date_upd")]
		public PrestaShopDateTime DateUpdate = new PrestaShopDateTime();
		[PrestaShop("invoice_date")]
		public PrestaShopDateTime InvoiceDate = new PrestaShopDateTime();
		/// <summary>Nom du mode de paiement.</summary>
		[PrestaShop("payment")]
		public PrestaShopString Payment = new PrestaShopString();
		/// <summary>Taux de taxe du transport, en pourcentage.</summary>
		[PrestaShop("carrier_tax_rate")]
		public PrestaShopFloat ShipTauxTaxe = new PrestaShopFloat();
		/// <summary>
		/// None of these totals is ReadOnly. On Store, each one is recopied as read unless it was
		/// changed.
		/// </summary>
		[PrestaShop("total_shipping")]
		public PrestaShopFloat TotalShipping = new PrestaShopFloat();
		[PrestaShop("total_wrapping")]
		public PrestaShopFloat TotalWrapping = new PrestaShopFloat();
		[PrestaShop("total_paid")]
		public PrestaShopFloat TotalPaid = new PrestaShopFloat();
		[PrestaShop("total_discounts")]
		public PrestaShopFloat TotalDiscounts = new PrestaShopFloat();
		/// <summary>Lignes de la commande (associations/order_rows).</summary>
		[PrestaShop("associations")]
		public PrestaShopOrderAssociations OrderDetails = new PrestaShopOrderAssociations();

		/// <summary>
		/// "orders" goes into the URL and "order" must be the response root. Every declared field
		/// is sent back on Store.
		/// </summary>
		public Order(PrestaShopWebService webService)
			: base(webService, "orders", "order")
		{
		}
	}
}
