// Remplaçant de l'édition « brouillard de caisse » (EditionsSpec.Brouillard) : elle ne lit pas la base, elle porte
// ses options et ses filtres jusqu'au moteur de rapports (VReporter), qui les écrit dans le document.
using Filters;
using ManagedReports.Cron;
using RepGestionBase;

namespace EditionsSpec.Brouillard
{
	/// <summary>
	/// Le brouillard de caisse (Z, feuille de journée) : les parties à éditer et les ventes concernées.
	/// </summary>
	public class BrouillardCaisse
	{
		public CronArgsBrouillard.BrouillardOptions BrouillardOptions { get; set; }
		public FilterComponent Filters { get; set; }

		public BrouillardCaisse(ContexteMetier contexte)
		{
		}
	}
}
