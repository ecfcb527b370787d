using RepGestionBase;
using TemplateObjet;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Préparation de la configuration pour le pont du web service PrestaShop (PrestaShopWebService).
	/// </summary>
	public partial class PrestaShopWebSiteConfiguration
	{
		private bool _Inited;

		/// <summary>La configuration a été préparée pour le pont du web service.</summary>
		public bool Inited
		{
			get { return _Inited; }
		}

		/// <summary>
		/// Vérifie ce que le pont du web service exige du paramétrage (adresse, clé) et oublie les fournisseurs
		/// d'une connexion précédente : le pont qui se connecte les pose à nouveau.
		/// </summary>
		public void Init(ContexteMetier ctx, PrestaShopWebService webService)
		{
			// The constructor has already trimmed the address and added /api/, so an empty address
			// here means none was configured.
			if (string.IsNullOrEmpty(_SpecificConfig.URL))
				throw new LException("Le site PrestaShop {0} n'a pas d'adresse", NoSite);
			if (string.IsNullOrEmpty(_SpecificConfig.APIKey))
				throw new LException("Le site PrestaShop {0} n'a pas de clé de web service (APIKey)", NoSite);
			// These are cleared so a new connection never reuses the suppliers of an earlier one.
			// The bridge sets them again when it connects.
			_PrestaShopSupplierID = null;
			_PrestaShopRecuperationSupplierID = null;
			ctx.Logs.Debug("Site PrestaShop {0} : web service {1}, boutique {2}, langue {3}", NoSite, _SpecificConfig.URL, _SpecificConfig.ShopID, _SpecificConfig.LangID);
			_Inited = true;
		}
	}
}
