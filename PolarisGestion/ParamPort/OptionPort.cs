namespace ParamPort
{
	/// <summary>
	/// Les éditeurs de chaque type de port.
	/// </summary>
	public static class OptionPort
	{
		/// <summary>
		/// Indicé par (int)Port.TypePortParam. TOptionPrinterDriver imprime lui-même et n'en demande aucun.
		/// </summary>
		public static readonly EditeursPort[] Assembly = new EditeursPort[]
		{
			Usb(),		// Usb
			new EditeursPort(),	// Printer
		};

		/// <summary>
		/// Le port USB : les tickets sur l'imprimante de tickets (ESC/POS), les étiquettes sur une Eltron (EPL2).
		/// </summary>
		private static EditeursPort Usb()
		{
			// Assembly is indexed by the port type's value, so Usb() must stay the first entry.
			// One ticket editor covers every text job.
			const string ticket = "Port.Editions.EditionTicketUSB, PolarisGestion";
			const string etiquette = "Port.Editions.EditionEtiquetteUSB, PolarisGestion";
			// Every job gets an editor here: the label jobs go to the Eltron editor and the drawer
			// to its own editor.
			return new EditeursPort
			{
				Ticket = ticket, TicketCartePrePayerNF525 = ticket, TicketService = ticket, BandCaisse = ticket, Cheque = ticket,
				Facturette = ticket, Z = ticket, LogBand = ticket, Bon = ticket, BonCD = ticket, EditSaisieBarre = ticket,
				EditionDesVente = ticket, MessageDefectueux = ticket, TestImpressionTicket = ticket, ImpressionTransfert = ticket,
				ImpressionReservation = ticket, Tiroir = "Port.Editions.EditionTiroirUSB, PolarisGestion",
				EtiquetteBons = etiquette, EtiquetteClient = etiquette, EtiquetteCarteInterne = etiquette, TestImpressionEltron = etiquette,
			};
		}
	}
}
