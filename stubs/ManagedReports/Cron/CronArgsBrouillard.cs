// Remplaçant des arguments de la tâche « brouillard de caisse » des rapports gérés (ManagedReports.Cron) : les options
// du brouillard, que l'impression du Z combine, et ce qu'en édite la tâche planifiée (EditionsSpec.Cron.EditBrouillard).
using System;
using System.Collections.Generic;
using TemplateObjet;

namespace ManagedReports.Cron
{
	/// <summary>
	/// Les arguments de la tâche planifiée du brouillard de caisse (feuille de journée) : la période, les magasins, les
	/// caisses, les parties à éditer et le dossier où écrire le document.
	/// </summary>
	public class CronArgsBrouillard : SerializableXml<CronArgsBrouillard>
	{
		/// <summary>
		/// Les parties du brouillard de caisse à éditer.
		/// </summary>
		[Flags]
		public enum BrouillardOptions
		{
			Caisse = 1,
			Bon_du_Jour = 2,
			Remise_Banque = 4,
			Annulation = 8,
			Impression_Cumulee = 16,
			Evolution_Fond = 32
		}

		/// <summary>Premier et dernier jour de la période ; sans eux, la veille de l'exécution.</summary>
		public DateTime? DateDeb;
		public DateTime? DateFin;
		/// <summary>Les numéros des magasins ; vide : tous les magasins.</summary>
		public List<string> Magasins = new List<string>();
		/// <summary>Toutes les caisses, sinon celles de CaisseDeb à CaisseFin.</summary>
		public bool ToutesCaisses = true;
		public int CaisseDeb;
		public int CaisseFin;
		public BrouillardOptions Options = BrouillardOptions.Caisse | BrouillardOptions.Evolution_Fond;
		/// <summary>Le dossier où le document (PDF) est écrit.</summary>
		public string Dossier = "";
	}
}
