// Remplaçant du moteur de rapports gérés VReport : un rapport n'est pas mis en page, il est rendu comme un
// CustomReport nommé d'après sa classe, avec ses options et ses filtres en lignes « clé : valeur », puis imprimé ou
// écrit en PDF.
using System.Globalization;
using CustomReports;
using EditionsSpec.Brouillard;
using TemplateObjet;

namespace VReport
{
	public static class VReporter
	{
		/// <summary>
		/// Imprime le brouillard de caisse sur l'imprimante : ses options, puis la période (dates au format court de
		/// la culture), les magasins et les caisses de son filtre ; rend le titre du travail d'impression.
		/// </summary>
		public static string BuildAndPrintTicket(ProgressTraitment traitement, BrouillardCaisse rapport, CultureInfo culture, string imprimante)
		{
			traitement?.CancelCheck();
			return new CustomReport(null, nameof(BrouillardCaisse)).BuildAndRender(null, rapport, Options(rapport, culture), null, false, null).Print(imprimante);
		}

		/// <summary>
		/// Écrit le brouillard de caisse, rendu comme BuildAndPrintTicket, dans un nouveau fichier PDF (A4) ; rend son chemin.
		/// </summary>
		public static string BuildAndRenderToPDF(ProgressTraitment traitement, BrouillardCaisse rapport, CultureInfo culture)
		{
			traitement?.CancelCheck();
			return new CustomReport(null, nameof(BrouillardCaisse)).BuildAndRenderToPDF(null, rapport, Options(rapport, culture), null, true, false, null);
		}

		private static CustomReportOptions Options(BrouillardCaisse rapport, CultureInfo culture)
		{
			CustomReportOptions options = new CustomReportOptions();
			options.Set("options", rapport.BrouillardOptions.ToString());
			if (rapport.Filters != null)
			{
				options.Set("date_deb", rapport.Filters.DateDeb.ToString("d", culture));
				options.Set("date_fin", rapport.Filters.DateFin.ToString("d", culture));
				options.Set("mags", rapport.Filters.Magasins);
				options.Set("toute_caisse", rapport.Filters.ToutesCaisses);
				options.Set("caisse_deb", rapport.Filters.CaisseDeb);
				options.Set("caisse_fin", rapport.Filters.CaisseFin);
			}
			return options;
		}
	}
}
