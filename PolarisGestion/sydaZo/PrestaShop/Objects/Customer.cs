using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Client PrestaShop (customers).
	/// </summary>
	public class Customer : PrestaShopResource
	{
		[PrestaShop("email")]
		public PrestaShopString Email = new PrestaShopString();
		/// <summary>
		/// firstname, lastname, email and the rest must stay unique in this hierarchy. If a
		/// subclass declares one of them again, Champs throws.
		/// </summary>
		[PrestaShop("firstname")]
		public PrestaShopString FirstName = new PrestaShopString();
		[PrestaShop("lastname")]
		public PrestaShopString LastName = new PrestaShopString();
		/// <summary>Civilité (genders : 1 monsieur, 2 madame).</summary>
		[PrestaShop("id_gender")]
		public PrestaShopID GenderID = new PrestaShopID();
		[PrestaShop("active")]
		public PrestaShopBool Active = new PrestaShopBool();
		[PrestaShop("newsletter")]
		public PrestaShopBool Newsletter = new PrestaShopBool();
		/// <summary>Date de dernière modification, telle que PrestaShop l'écrit (repère des importations).</summary>
		[PrestaShop("date_upd")]
		public PrestaShopString SyncMark = new PrestaShopString();

		/// <summary>
		/// date_upd is declared with no ReadOnly flag. So it is recopied as read, or rewritten if
		/// SyncMark changes.
		/// </summary>
		public Customer(PrestaShopWebService webService)
			: base(webService, "customers", "customer")
		{
		}
	}
}
