using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Client PrestaShop (customers) tel que l'exportation des clients l'écrit : PrestaShop exige un mot de passe à
	/// la création du compte.
	/// </summary>
	public class CustomerAccount : Customer
	{
		/// <summary>
		/// On creation, passwd is written as a declared field, empty unless set. For a read
		/// customer, it is recopied as read unless changed.
		/// </summary>
		[PrestaShop("passwd")]
		public PrestaShopString Password = new PrestaShopString();

		public CustomerAccount(PrestaShopWebService webService)
			: base(webService)
		{
		}
	}
}
