/*
 * Writes one PDF per non-deleted stock-movement slip of the configured type whose date falls in
 * the period. Run checks the folder and the type, resolves the period and the report name, reads
 * every matching slip into a list, and then renders each slip with one shared CustomReport. Each
 * rendered temporary PDF is copied into the folder and then deleted, and the run message lists the
 * names of the files written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CustomReports;
using LoadResources;
using ralrifen_GestionStock.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Tâche planifiée « Générer des bons de mouvements de stock » : écrit chaque bon du type choisi de la période
	/// (bon_mouvement), au format BON_CR_TYPE&lt;type&gt;_&lt;variante&gt;, en PDF, dans le dossier de ses arguments.
	/// </summary>
	public class EditBon : CronTacheWithArgs<CronArgsBon>
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (string.IsNullOrWhiteSpace(_Configuration.Dossier))
				throw new LException(LoadPack.Translate("Aucun dossier n'est donné pour écrire les bons."));
			// The type is checked before any query, so a run configured with Aucun fails at once
			// and writes nothing.
			if (_Configuration.Type == MetierMvt.TypeRealMvt.Aucun)
				throw new LException(LoadPack.Translate("Aucun type de bon n'est donné."));

			// A missing date falls back to the day before the run, and both bounds are cut to
			// midnight; the SQL BETWEEN then includes both days.
			DateTime dateDeb = (_Configuration.DateDeb ?? DateTime.Today.AddDays(-1)).Date;
			DateTime dateFin = (_Configuration.DateFin ?? DateTime.Today.AddDays(-1)).Date;
			// A variant of zero or less falls back to 1, so a type whose value is 3 with Variante
			// 0 gives BON_CR_TYPE3_1.
			string format = "BON_CR_TYPE" + Convert.ToInt32(_Configuration.Type) + "_" + (_Configuration.Variante > 0 ? _Configuration.Variante : 1);
			string type = EnumDescription.ReturnDescription(_Configuration.Type);
			List<string> fichiers = new List<string>();

			using (ctx.Logs.Do(LoadPack.Translate("Bons « {0} » du {1:d} au {2:d}, format {3}"), type, dateDeb, dateFin, format))
			{
				// All slips are collected first, so the SQL read is finished before any report
				// work starts.
				List<Tuple<long, string, DateTime, string>> bons = new List<Tuple<long, string, DateTime, string>>();
				ctx.SQLReader(string.Format(@"SELECT b.no_bon_mouvement, b.numero, b.date_mouvement, m.nom
					FROM bon_mouvement AS b
					LEFT JOIN magasin AS m ON (m.no_magasin = b.no_magasin)
					WHERE b.quarantaine = 0 AND b.type_mouvement = {0} AND b.date_mouvement BETWEEN '{1}' AND '{2}'
					ORDER BY b.date_mouvement, b.no_bon_mouvement", Convert.ToInt32(_Configuration.Type), StringSQL.FormatSQLDate(dateDeb), StringSQL.FormatSQLDate(dateFin)),
					r => bons.Add(Tuple.Create(r.DataReader.GetInt64(0), r.DataReader.GetString(1) ?? "", r.DataReader.GetDateTime(2), r.DataReader.GetString(3) ?? "")));

				Directory.CreateDirectory(_Configuration.Dossier);
				CustomReport rapport = new CustomReport(ctx, format);
				foreach (Tuple<long, string, DateTime, string> bon in bons)
				{
					CustomReportOptions options = new CustomReportOptions();
					options.Set("numero", bon.Item2);
					options.Set("type", type);
					options.Set("date", bon.Item3);
					options.Set("magasin", bon.Item4);
					// The slip's own id is the single key handed to the report.
					string pdf = rapport.BuildAndRenderToPDF(ctx, null, options, null, true, false, new string[] { bon.Item1.ToString() });

					// A slip without a number is named by its id, and any character not allowed in
					// file names becomes "_": number "A/12" of type Commande gives
					// Bon_Commande_A_12.pdf. Copy with overwrite replaces a file of the same name.
					string nom = bon.Item2 != "" ? bon.Item2 : bon.Item1.ToString();
					string fichier = Path.Combine(_Configuration.Dossier, "Bon_" + _Configuration.Type + "_" + string.Join("_", nom.Split(Path.GetInvalidFileNameChars())) + ".pdf");
					File.Copy(pdf, fichier, true);
					File.Delete(pdf);
					fichiers.Add(Path.GetFileName(fichier));
					ctx.Logs.Info(LoadPack.Translate("Bon n°{0} écrit : {1}"), bon.Item2, fichier);
				}
			}

			OutArgs.IsError = false;
			OutArgs.Message = LoadPack.StringFormat("{0} bon(s) « {1} » écrit(s) dans {2} : {3}", fichiers.Count, type, _Configuration.Dossier, string.Join(", ", fichiers));
		}
	}
}
