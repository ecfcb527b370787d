using TemplateObjet;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Réglages d'un site PrestaShop, enregistrés en XML dans si_site.params.
	/// </summary>
	public class PrestaShopXmlConfig : SerializableXml<PrestaShopXmlConfig>
	{
		/// <summary>Adresse du web service de la boutique (…/api/).</summary>
		public string URL = "";
	}
}
