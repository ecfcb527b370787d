// Remplaçant des arguments de la tâche « brouillard de caisse » des rapports gérés (ManagedReports.Cron) : seules
// les options du brouillard, que l'impression du Z combine, sont reprises.
using System;

namespace ManagedReports.Cron
{
	public static class CronArgsBrouillard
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
	}
}
