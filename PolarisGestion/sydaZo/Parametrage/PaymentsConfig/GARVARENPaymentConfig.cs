using System.Collections.Generic;
using System.Text;
using System.Web;
using TemplateObjet;

namespace sydaZo.Parametrage.PaymentsConfig
{
	/// <summary>
	/// Moyens de paiement d'un site GARVAREN (si_site.payment_config, XML), envoyés avec sa configuration.
	/// </summary>
	public class GARVARENPaymentConfig : SerializableXml<GARVARENPaymentConfig>
	{
		public List<Parametre> Parametres = new List<Parametre>();

		public class Parametre
		{
			public string Nom = "";
			public string Valeur = "";
		}

		/// <summary>
		/// Ajoute un élément config par paramètre, nommé PAYMENT_&lt;nom&gt;.
		/// </summary>
		public void CompleteConfig(StringBuilder message)
		{
			// Name and value are HTML-encoded so that &, < and > cannot break the XML message. An
			// empty list adds nothing.
			foreach (Parametre parametre in Parametres)
				message.AppendFormat("<config><param_name>PAYMENT_{0}</param_name><param_value>{1}</param_value></config>",
					HttpUtility.HtmlEncode(parametre.Nom), HttpUtility.HtmlEncode(parametre.Valeur));
		}
	}
}
