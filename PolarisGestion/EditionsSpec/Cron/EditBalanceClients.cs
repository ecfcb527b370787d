using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CustomReports;
using LoadResources;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Tâche planifiée « Générer la balance clients » : pour chaque client (membre), le montant de ses ventes et celui de
	/// ses règlements jusqu'à la date de la balance, et leur différence (le solde dû), écrits en PDF dans le dossier de ses
	/// arguments. Une vente est au client qu'elle porte (ligvte.no_membre), sinon à celui de sa carte de fidélité ; les
	/// ventes annulées et de formation (mode école) ne comptent pas.
	/// </summary>
	public class EditBalanceClients : CronTacheWithArgs<CronArgsBalanceClients>
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (string.IsNullOrWhiteSpace(_Configuration.Dossier))
				throw new LException(LoadPack.Translate("Aucun dossier n'est donné pour écrire la balance clients."));

			// The time of day is dropped; the SQL filter and the file name use only the date.
			DateTime date = (_Configuration.DateBalance ?? DateTime.Today).Date;
			string fichier;
			int nbClients = 0;
			using (ctx.Logs.Do(LoadPack.Translate("Balance clients au {0:d}"), date))
			{
				CustomReportOptions options = new CustomReportOptions();
				options.Set("date", date);
				options.Set(LoadPack.Translate("client"), LoadPack.Translate("ventes, règlements, solde"));
				List<string> cles = new List<string>();
				decimal totalVentes = 0, totalReglements = 0;
				// Details and payments are summed per sale in separate subqueries before grouping,
				// so a sale with several of each is not multiplied as a direct join would do. A
				// sale with no member on either the sale or its card is left out by the join with
				// membre.
				ctx.SQLReader(string.Format(@"SELECT m.no_membre, ADDSTR(m.nom, ' ', m.prenom), SUM(v.ventes), SUM(v.reglements)
					FROM (SELECT COALESCE(l.no_membre, c.no_membre) AS no_membre,
							(SELECT COALESCE(SUM(d.pvt), 0) FROM detvte AS d WHERE d.no_ligvte = l.no_ligvte AND d.quarantaine = 0) AS ventes,
							(SELECT COALESCE(SUM(r.rg), 0) FROM modreg AS r WHERE r.no_ligvte = l.no_ligvte AND r.quarantaine = 0) AS reglements
						FROM ligvte AS l
						JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
						LEFT JOIN carte AS c ON (c.no_carte = l.no_carte)
						WHERE l.quarantaine = 0 AND l.mode_ecole = 0 AND e.quarantaine = 0 AND e.date_vte <= '{0}') AS v
					JOIN membre AS m ON (m.no_membre = v.no_membre)
					GROUP BY m.no_membre, m.nom, m.prenom
					ORDER BY m.nom, m.prenom, m.no_membre", StringSQL.FormatSQLDate(date)), r =>
				{
					long noMembre = r.DataReader.GetInt64(0);
					decimal ventes = r.DataReader.GetDecimal(2);
					decimal reglements = r.DataReader.GetDecimal(3);
					cles.Add(noMembre.ToString());
					// The key holds the member number as well as the name, so two clients with the
					// same name stay separate. E.g. 120 sold and 45.5 paid give 120.00, 45.50,
					// 75.00.
					options.Set(noMembre + " " + (r.DataReader.GetString(1) ?? ""), new string[] { Montant(ventes), Montant(reglements), Montant(ventes - reglements) });
					totalVentes += ventes;
					totalReglements += reglements;
				});
				nbClients = cles.Count;
				options.Set(LoadPack.Translate("total"), new string[] { Montant(totalVentes), Montant(totalReglements), Montant(totalVentes - totalReglements) });

				// The member numbers go to the report in the query order: name, first name, then
				// number.
				string pdf = new CustomReport(ctx, "BALANCE_CLIENTS").BuildAndRenderToPDF(ctx, null, options, null, true, false, cles.ToArray());
				Directory.CreateDirectory(_Configuration.Dossier);
				fichier = Path.Combine(_Configuration.Dossier, string.Format("BalanceClients_{0:yyyy-MM-dd}.pdf", date));
				// The temporary PDF replaces any balance already written for the same date, then
				// is deleted.
				File.Copy(pdf, fichier, true);
				File.Delete(pdf);
				ctx.Logs.Info(LoadPack.Translate("Balance de {0} client(s) écrite : {1}"), nbClients, fichier);
			}

			OutArgs.IsError = false;
			OutArgs.Message = LoadPack.StringFormat("Balance de {0} client(s) au {1:d} écrite : {2}", nbClients, date, fichier);
		}

		/// <summary>
		/// Invariant culture keeps the dot as decimal separator whatever the server's language.
		/// </summary>
		private static string Montant(decimal montant)
		{
			return montant.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}
}
