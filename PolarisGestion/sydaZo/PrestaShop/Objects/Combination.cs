using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Déclinaison PrestaShop (combinations).
	/// </summary>
	public class Combination : PrestaShopResource
	{
		[PrestaShop("id_product")]
		public PrestaShopID ProductID = new PrestaShopID();
		/// <summary>Déclinaison par défaut de son produit.</summary>
		[PrestaShop("default_on")]
		public PrestaShopBool IsDefault = new PrestaShopBool();
		/// <summary>Prix d'achat HT.</summary>
		[PrestaShop("wholesale_price")]
		public PrestaShopFloat PAHT = new PrestaShopFloat();
		/// <summary>Impact HT de la déclinaison sur le prix du produit.</summary>
		[PrestaShop("price")]
		public PrestaShopFloat PVHT = new PrestaShopFloat();

		/// <summary>
		/// "combinations" goes into the URL. "combination" must be the root element of each
		/// response, or Load throws. id_product is sent back as read unless changed.
		/// </summary>
		public Combination(PrestaShopWebService webService)
			: base(webService, "combinations", "combination")
		{
		}
	}
}
