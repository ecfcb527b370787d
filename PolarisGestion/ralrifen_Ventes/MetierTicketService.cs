using RepGestionBase;
using RepMetier;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Un service vendu en caisse (ticketservice : retouche, réparation…) : le titre et le texte de son ticket.
	/// </summary>
	public class MetierTicketService : MetierObjetSynchro
	{
		/// <summary>
		/// Ce qu'imprime le ticket du service.
		/// </summary>
		public class InfoTicketService
		{
			public string Titre = "";
			public string TextTicket = "";
		}

		private TClassTable _TicketService;

		/// <summary>Le titre et le texte du ticket du service.</summary>
		public InfoTicketService InfoService { get; private set; }

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			// The object's only table. LoadFromTicketService reads titre and text_ticket from it
			// after Load.
			_TicketService = new TClassTable(Parent, new TRefTable("ticketservice"), ContexteCMetier);
			return new TClassTable[] { _TicketService };
		}

		/// <summary>
		/// Le service de ce numéro ; null s'il n'existe pas.
		/// </summary>
		public static MetierTicketService LoadFromTicketService(ContexteMetier ctx, long noTicketService)
		{
			MetierTicketService service = new MetierTicketService();
			service.Load(ctx, new ChampWhere("ticketservice", "no_ticketservice = " + noTicketService));
			// A row still in creation after Load means no ticketservice has this number, so the
			// caller gets null.
			if (service.IsCreation())
				return null;
			// Null columns become empty strings, so Titre and TextTicket are never null after a
			// load.
			service.InfoService = new InfoTicketService
			{
				Titre = (string)service._TicketService["titre"] ?? "",
				TextTicket = (string)service._TicketService["text_ticket"] ?? ""
			};
			return service;
		}
	}
}
