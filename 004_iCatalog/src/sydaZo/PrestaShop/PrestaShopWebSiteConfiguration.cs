using RepGestionBase;
using TemplateObjet;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Configuration d'un site PrestaShop (ligne de si_site).
	/// </summary>
	public class PrestaShopWebSiteConfiguration
	{
		public readonly long NoSite;
		public PrestaShopXmlConfig _SpecificConfig;

		public PrestaShopWebSiteConfiguration(ContexteMetier ctx, long noSite)
		{
			NoSite = noSite;
			string parametres = null;
			ctx.SQLReader("SELECT params FROM si_site WHERE no_si_site = " + noSite, r => parametres = r.DataReader.GetString(0));
			if (string.IsNullOrEmpty(parametres))
				throw new LException("Le site PrestaShop {0} n'est pas configuré", noSite);
			_SpecificConfig = PrestaShopXmlConfig.LoadFromXMLWithError(parametres);
		}

		public PrestaShopXmlConfig Config
		{
			get { return _SpecificConfig; }
		}
	}
}
