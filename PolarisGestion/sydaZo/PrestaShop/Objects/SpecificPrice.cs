using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Prix spécifique PrestaShop (specific_prices) : une réduction d'un produit ou d'une déclinaison sur une
	/// période. Neuf, il vaut pour la boutique du site, tous paniers, monnaies, pays, groupes et clients, dès une
	/// unité, sur le prix de base du produit.
	/// </summary>
	public class SpecificPrice : PrestaShopResource
	{
		[PrestaShop("id_product")]
		public PrestaShopID ProductID = new PrestaShopID();
		/// <summary>Déclinaison ; 0 : toutes celles du produit.</summary>
		[PrestaShop("id_product_attribute")]
		public PrestaShopID CombinationID = new PrestaShopID() { Value = "0" };
		/// <summary>percentage (Reduction est une fraction : 0.2 pour 20 %) ou amount.</summary>
		[PrestaShop("reduction_type")]
		public PrestaShopString ReductionType = new PrestaShopString("percentage");
		/// <summary>
		/// SyncPromos writes one of the six Polaris percentages of a sale here, one per period.
		/// </summary>
		[PrestaShop("reduction")]
		public PrestaShopFloat Reduction = new PrestaShopFloat();
		/// <summary>Une réduction en montant s'entend TTC.</summary>
		[PrestaShop("reduction_tax")]
		public PrestaShopBool ReductionTax = new PrestaShopBool(true);
		/// <summary>
		/// From and To bound one period; SyncPromos chains plan dates, so one price's To is the
		/// next one's From.
		/// </summary>
		[PrestaShop("from")]
		public PrestaShopDateTime From = new PrestaShopDateTime();
		[PrestaShop("to")]
		public PrestaShopDateTime To = new PrestaShopDateTime();

#pragma warning disable 0414 // lus et écrits par réflexion (PrestaShopResource)
		// Champs que PrestaShop exige à la création, à la valeur « pour tous ».
		[PrestaShop("id_shop")]
		private PrestaShopID _ShopID = new PrestaShopID();
		/// <summary>
		/// SyncPromos only reuses prices with id_cart, id_currency, id_country, id_group and
		/// id_customer at 0 and from_quantity 1, so these defaults keep the prices this class
		/// writes inside that filter.
		/// </summary>
		[PrestaShop("id_cart")]
		private PrestaShopID _CartID = new PrestaShopID() { Value = "0" };
		[PrestaShop("id_currency")]
		private PrestaShopID _CurrencyID = new PrestaShopID() { Value = "0" };
		[PrestaShop("id_country")]
		private PrestaShopID _CountryID = new PrestaShopID() { Value = "0" };
		[PrestaShop("id_group")]
		private PrestaShopID _GroupID = new PrestaShopID() { Value = "0" };
		[PrestaShop("id_customer")]
		private PrestaShopID _CustomerID = new PrestaShopID() { Value = "0" };
		/// <summary>-1 : le prix de base du produit.</summary>
		[PrestaShop("price")]
		private PrestaShopFloat _Price = new PrestaShopFloat() { Value = -1m };
		[PrestaShop("from_quantity")]
		private PrestaShopQty _FromQuantity = new PrestaShopQty(1);
#pragma warning restore 0414

		public SpecificPrice(PrestaShopWebService webService)
			: base(webService, "specific_prices", "specific_price")
		{
			// Must equal the id_shop filter SyncPromos uses when it looks for prices to reuse or
			// delete.
			_ShopID.Value = webService.Configuration._SpecificConfig.ShopID;
		}
	}
}
