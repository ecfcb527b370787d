/*
 * Renders the cash journal for a period, a set of shops and a range of tills into a single PDF in
 * the configured folder. Missing dates and shops get defaults, then a BrouillardCaisse is built
 * with the configured options and a sale filter and rendered through VReporter. The temporary PDF
 * is then copied into the folder and deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EditionsSpec.Brouillard;
using Filters;
using LoadResources;
using ManagedReports.Cron;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using VReport;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Tâche planifiée « Brouillard/Feuille de journée » : écrit le brouillard de caisse de la période, des magasins et des
	/// caisses choisis, en PDF, dans le dossier de ses arguments.
	/// </summary>
	public class EditBrouillard : CronTacheWithArgs<CronArgsBrouillard>
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (string.IsNullOrWhiteSpace(_Configuration.Dossier))
				throw new LException(LoadPack.Translate("Aucun dossier n'est donné pour écrire le brouillard de caisse."));

			// Yesterday is computed once, so both bounds default to the same day.
			DateTime jour = DateTime.Today.AddDays(-1);
			DateTime dateDeb = (_Configuration.DateDeb ?? jour).Date;
			DateTime dateFin = (_Configuration.DateFin ?? jour).Date;
			// A null or empty list means every non-deleted shop, with their ids as text in id
			// order.
			List<string> magasins = _Configuration.Magasins != null && _Configuration.Magasins.Count > 0
				? _Configuration.Magasins
				: ctx.SqlQueryListString("SELECT no_magasin::text FROM magasin WHERE quarantaine = 0 ORDER BY no_magasin");

			string fichier;
			using (ctx.Logs.Do(LoadPack.Translate("Brouillard de caisse du {0:d} au {1:d}"), dateDeb, dateFin))
			{
				BrouillardCaisse brouillard = new BrouillardCaisse(ctx)
				{
					BrouillardOptions = _Configuration.Options
				};
				brouillard.Filters = FilterComponent.CreateForEntvte(new List<Pool> { ctx.Pool }, ctx.UserParams, dateDeb, dateFin,
					_Configuration.ToutesCaisses, _Configuration.CaisseDeb, _Configuration.CaisseFin, magasins);
				string pdf = VReporter.BuildAndRenderToPDF(ctx.ProgressTraitment, brouillard, LoadPack.CurrentCulture);

				Directory.CreateDirectory(_Configuration.Dossier);
				// Both dates are in the file name, so each period gets its own file, and a new run
				// for the same period replaces it.
				fichier = Path.Combine(_Configuration.Dossier, string.Format("Brouillard_{0:yyyy-MM-dd}_{1:yyyy-MM-dd}.pdf", dateDeb, dateFin));
				File.Copy(pdf, fichier, true);
				File.Delete(pdf);
				ctx.Logs.Info(LoadPack.Translate("Brouillard écrit : {0}"), fichier);
			}

			OutArgs.IsError = false;
			OutArgs.Message = LoadPack.StringFormat("Brouillard de caisse écrit : {0}", fichier);
		}
	}
}
