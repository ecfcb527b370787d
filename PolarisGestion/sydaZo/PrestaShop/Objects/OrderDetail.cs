using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Ligne de commande PrestaShop (order_details).
	/// </summary>
	public class OrderDetail : PrestaShopResource
	{
		/// <summary>Taxes de la ligne (PrestaShop 1.5 et suivants).</summary>
		[PrestaShop("associations")]
		public PrestaShopOrderDetailAssociations Associations = new PrestaShopOrderDetailAssociations();
		/// <summary>
		/// Read as plain text, untrimmed. An empty or missing element gives "".
		/// </summary>
		[PrestaShop("product_ean13")]
		public PrestaShopString CodeEAN = new PrestaShopString();
		[PrestaShop("product_supplier_reference")]
		public PrestaShopString ProductSupplierReference = new PrestaShopString();
		/// <summary>Prix unitaire HT.</summary>
		[PrestaShop("product_price")]
		public PrestaShopFloat ProductPrice = new PrestaShopFloat();
		[PrestaShop("reduction_amount")]
		public PrestaShopFloat ReductionAmount = new PrestaShopFloat();
		/// <summary>Réduction en pourcentage.</summary>
		[PrestaShop("reduction_percent")]
		public PrestaShopFloat ReductionPercent = new PrestaShopFloat();
		/// <summary>Taux de taxe en pourcentage (PrestaShop 1.4).</summary>
		[PrestaShop("tax_rate")]
		public PrestaShopFloat TauxTaxes = new PrestaShopFloat();
		/// <summary>Total TTC de la ligne (PrestaShop 1.5 et suivants).</summary>
		[PrestaShop("total_price_tax_incl")]
		public PrestaShopFloat PVTTTC = new PrestaShopFloat();
		/// <summary>
		/// This is the ordered quantity. It is not ReadOnly, so it is sent back on Store.
		/// </summary>
		[PrestaShop("product_quantity")]
		public PrestaShopQty ProductQty = new PrestaShopQty();

		/// <summary>
		/// Both tax_rate (1.4) and the 1.5 associations are declared. Whichever element the shop
		/// sends is loaded; the other keeps its new-resource value.
		/// </summary>
		public OrderDetail(PrestaShopWebService webService)
			: base(webService, "order_details", "order_detail")
		{
		}
	}
}
