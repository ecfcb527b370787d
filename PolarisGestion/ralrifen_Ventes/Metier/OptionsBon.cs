namespace ralrifen_Ventes.Metier
{
	/// <summary>
	/// Ce qu'imprime un bon d'un type (OptionVente.SelectParamBon) : son titre ("" pour la description du type), ses
	/// textes de début et de fin de ticket, et son support.
	/// </summary>
	public class OptionsBon
	{
		/// <summary>
		/// Le support sur lequel les bons du type sont édités.
		/// </summary>
		public enum TSupport
		{
			/// <summary>Sur l'imprimante ticket : chaque impression est comptée (MetierBon.CompteImpression).</summary>
			Ticket = 0,
			/// <summary>Sur étiquettes (impression des étiquettes de bons).</summary>
			Etiquette = 1
		}

		/// <summary>
		/// Defaults describe a bon with no parameters: empty texts, printed on the ticket printer.
		/// </summary>
		public string Titre = "";
		public string TextDebutTicket = "";
		public string TextFinTicket = "";
		public TSupport Support = TSupport.Ticket;
	}
}
