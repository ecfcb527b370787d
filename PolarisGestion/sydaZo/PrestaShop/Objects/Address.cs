/*
 * Maps a PrestaShop address. Each field's PrestaShop attribute names the XML element that carries
 * it. The base resource is built with the names addresses and address. The subclass that exports
 * addresses adds the recipient's last and first name.
 */
using sydaZo.PrestaShop.Types;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Adresse PrestaShop (addresses).
	/// </summary>
	public class Address : PrestaShopResource
	{
		/// <summary>
		/// PrestaShop ID of the customer who owns the address.
		/// </summary>
		[PrestaShop("id_customer")]
		public PrestaShopID CustomerID = new PrestaShopID();
		/// <summary>
		/// Countries are only read by the bridge and never created, so this must be the ID of a
		/// country that already exists.
		/// </summary>
		[PrestaShop("id_country")]
		public PrestaShopID CountryID = new PrestaShopID();
		/// <summary>Nom que le client donne à l'adresse.</summary>
		[PrestaShop("alias")]
		public PrestaShopString Alias = new PrestaShopString();
		[PrestaShop("company")]
		public PrestaShopString Company = new PrestaShopString();
		[PrestaShop("address1")]
		public PrestaShopString Address1 = new PrestaShopString();
		[PrestaShop("address2")]
		public PrestaShopString Address2 = new PrestaShopString();
		[PrestaShop("postcode")]
		public PrestaShopString PostCode = new PrestaShopString();
		[PrestaShop("city")]
		public PrestaShopString City = new PrestaShopString();
		[PrestaShop("phone")]
		public PrestaShopString Phone = new PrestaShopString();
		/// <summary>Date de dernière modification, telle que PrestaShop l'écrit (repère des importations).</summary>
		[PrestaShop("date_upd")]
		public PrestaShopString SyncMark = new PrestaShopString();

		public Address(PrestaShopWebService webService)
			: base(webService, "addresses", "address")
		{
		}
	}
}
