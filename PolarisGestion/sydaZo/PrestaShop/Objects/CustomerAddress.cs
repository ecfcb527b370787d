using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Adresse PrestaShop (addresses) telle que l'exportation des adresses l'écrit : PrestaShop exige le nom et le
	/// prénom de son destinataire.
	/// </summary>
	public class CustomerAddress : Address
	{
		/// <summary>
		/// Address must not itself declare lastname or firstname. Champs rejects an element
		/// declared twice across the hierarchy.
		/// </summary>
		[PrestaShop("lastname")]
		public PrestaShopString LastName = new PrestaShopString();
		[PrestaShop("firstname")]
		public PrestaShopString FirstName = new PrestaShopString();

		public CustomerAddress(PrestaShopWebService webService)
			: base(webService)
		{
		}
	}
}
