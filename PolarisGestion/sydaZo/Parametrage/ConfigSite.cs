using TemplateObjet;

namespace sydaZo.Parametrage
{
	/// <summary>
	/// Paramètres complémentaires d'un site (si_site.params, XML).
	/// </summary>
	public class ConfigSite : SerializableXml<ConfigSite>
	{
		/// <summary>
		/// Empty by default, so an instance without this element keeps an empty string rather than
		/// null.
		/// </summary>
		public string GoogleAnalytics = "";
	}
}
