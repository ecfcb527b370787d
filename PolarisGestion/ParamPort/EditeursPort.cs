namespace ParamPort
{
	/// <summary>
	/// Les éditeurs (IEditPort) d'un type de port, un par travail : noms de types qualifiés par leur assembly,
	/// pour Type.GetType. Null : le type de port n'a pas (encore) d'éditeur pour ce travail.
	/// </summary>
	public class EditeursPort
	{
		/// <summary>
		/// Each field holds "Namespace.Type, Assembly", for example
		/// "Port.Editions.EditionTicketUSB, PolarisGestion". A new job needs a field here and a
		/// value for each port type.
		/// </summary>
		public string Ticket;
		public string Tiroir;
		public string TicketCartePrePayerNF525;
		public string TicketService;
		public string BandCaisse;
		public string Cheque;
		public string Facturette;
		public string Z;
		public string LogBand;
		public string Bon;
		public string BonCD;
		public string EditSaisieBarre;
		public string EtiquetteBons;
		public string EtiquetteClient;
		public string EtiquetteCarteInterne;
		public string EditionDesVente;
		public string MessageDefectueux;
		public string TestImpressionTicket;
		public string TestImpressionEltron;
		public string ImpressionTransfert;
		public string ImpressionReservation;
	}
}
