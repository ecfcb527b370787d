using RepGestionBase;

namespace ralrifen_Ventes.Metier
{
	/// <summary>
	/// Les options de la vente en caisse, lues dans les paramètres utilisateur (params_utilisateur).
	/// </summary>
	public class OptionVente
	{
		private readonly ParamsUtilisateur _Parametres;

		internal OptionVente(ParamsUtilisateur parametres)
		{
			_Parametres = parametres;
		}

		/// <summary>
		/// Le corps de l'e-mail qui envoie au client un ticket en PDF (clé ParamsMessageTicketPDF) ; "" sans paramètre.
		/// </summary>
		public string ParamsMessageTicketPDF
		{
			get { return _Parametres.GetString("ParamsMessageTicketPDF"); }
		}

		/// <summary>
		/// Le titre, les textes de début et de fin et le support des bons de ce type, aux clés nommées d'après lui :
		/// ParamsBons&lt;type&gt;Titre, ParamsBons&lt;type&gt;Textdebut, ParamsBons&lt;type&gt;TextFin et
		/// ParamsBons&lt;type&gt;Support (OptionsBon.TSupport en nombre, Ticket sans paramètre), ex. ParamsBonsAvoirTitre.
		/// </summary>
		public OptionsBon SelectParamBon(TypeBon type)
		{
			// The key is built from the text of type, e.g. Avoir gives ParamsBonsAvoirTitre.
			// Changing that text orphans the stored parameters.
			string prefixe = "ParamsBons" + type;
			return new OptionsBon
			{
				Titre = _Parametres.GetString(prefixe + "Titre"),
				TextDebutTicket = _Parametres.GetString(prefixe + "Textdebut"),
				TextFinTicket = _Parametres.GetString(prefixe + "TextFin"),
				Support = (OptionsBon.TSupport)_Parametres.GetInt32(prefixe + "Support")
			};
		}
	}
}
