/*
 * Writes one PDF per non-deleted invoice dated in the period. The invoices are read first, each
 * with its sale line and the total of that sale's non-deleted detail prices. For each invoice, the
 * sale is then loaded through MetierDebit. The shop's country picks the report, and the shop name,
 * the customer and the training mode fill its options. Each temporary PDF is copied into the
 * folder, deleted, and its file name kept for the run message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CustomReports;
using LoadResources;
using ralrifen_GestionStock.Metier.Vente;
using ralrifen_Ventes;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Tâche planifiée « Edition de factures » : écrit chaque facture de la période (facture : le numéro donné à une vente)
	/// au format de vente au détail du pays du magasin de la vente, FACTURE_DETAIL&lt;pays&gt;_&lt;variante&gt;
	/// (MetierFacture.GetPaysNomFacture), en PDF, dans le dossier de ses arguments.
	/// </summary>
	public class EditFactures : CronTacheWithArgs<CronArgsFactures>
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (string.IsNullOrWhiteSpace(_Configuration.Dossier))
				throw new LException(LoadPack.Translate("Aucun dossier n'est donné pour écrire les factures."));

			// Missing dates default to the day before the run, truncated to midnight, and both
			// ends are inclusive.
			DateTime dateDeb = (_Configuration.DateDeb ?? DateTime.Today.AddDays(-1)).Date;
			DateTime dateFin = (_Configuration.DateFin ?? DateTime.Today.AddDays(-1)).Date;
			// A variant of zero or less is treated as 1.
			int variante = _Configuration.Variante > 0 ? _Configuration.Variante : 1;
			List<string> fichiers = new List<string>();

			using (ctx.Logs.Do(LoadPack.Translate("Factures du {0:d} au {1:d}"), dateDeb, dateFin))
			{
				List<Tuple<long, string, DateTime, long, decimal>> factures = new List<Tuple<long, string, DateTime, long, decimal>>();
				// The fifth column sums pvt over the sale's non-deleted detail lines, with 0 when
				// there are none. That sum becomes the total_ttc option.
				ctx.SQLReader(string.Format(@"SELECT f.no_facture, f.numero, f.date_facture, f.no_ligvte,
						(SELECT COALESCE(SUM(d.pvt), 0) FROM detvte AS d WHERE d.no_ligvte = f.no_ligvte AND d.quarantaine = 0)
					FROM facture AS f
					WHERE f.quarantaine = 0 AND f.date_facture BETWEEN '{0}' AND '{1}'
					ORDER BY f.date_facture, f.no_facture", StringSQL.FormatSQLDate(dateDeb), StringSQL.FormatSQLDate(dateFin)),
					r => factures.Add(Tuple.Create(r.DataReader.GetInt64(0), r.DataReader.GetString(1) ?? "", r.DataReader.GetDateTime(2), r.DataReader.GetInt64(3), r.DataReader.GetDecimal(4))));

				Directory.CreateDirectory(_Configuration.Dossier);
				foreach (Tuple<long, string, DateTime, long, decimal> facture in factures)
				{
					// One full sale load per invoice supplies the country, the shop, the card and
					// the training mode.
					MetierDebit debit = MetierDebit.LoadLigVte(ctx, facture.Item4, false, false);
					long? pays = debit.MetierJourneeVente.GetPaysMagasin();
					// Without a shop country, the country part is left out: variant 2 then gives
					// FACTURE_DETAIL_2.
					string format = "FACTURE_DETAIL" + (pays == null ? "" : MetierFacture.GetPaysNomFacture(pays.Value)) + "_" + variante;

					CustomReportOptions options = new CustomReportOptions();
					options.Set("numero", facture.Item2);
					options.Set("date", facture.Item3);
					options.Set("vente", facture.Item4);
					options.Set("magasin", debit.MetierJourneeVente.GetNomMagasin());
					// A sale without a loyalty card gets an empty customer. Trim removes the space
					// left when the last name or the first name is empty.
					options.Set("client", debit.MetierCarteClient == null ? "" : (debit.MetierCarteClient.GetMembreNom() + " " + debit.MetierCarteClient.GetMembrePrenom()).Trim());
					// Amounts use the invariant culture with two decimals, so 1234.5 becomes
					// "1234.50" whatever the user's language.
					options.Set("total_ttc", facture.Item5.ToString("0.00", CultureInfo.InvariantCulture));
					// A null training-mode flag counts as false, and the invoice id is the single
					// key of the report.
					string pdf = new CustomReport(ctx, format).BuildAndRenderToPDF(ctx, null, options, null, true, debit.GetModeEcole() ?? false, new string[] { facture.Item1.ToString() });

					string nom = facture.Item2 != "" ? facture.Item2 : facture.Item1.ToString();
					// An invoice without a number is named by its id. Characters not allowed in
					// file names become "_", and an existing file of that name is replaced.
					string fichier = Path.Combine(_Configuration.Dossier, "Facture_" + string.Join("_", nom.Split(Path.GetInvalidFileNameChars())) + ".pdf");
					File.Copy(pdf, fichier, true);
					File.Delete(pdf);
					fichiers.Add(Path.GetFileName(fichier));
					ctx.Logs.Info(LoadPack.Translate("Facture n°{0} écrite ({1}) : {2}"), facture.Item2, format, fichier);
				}
			}

			OutArgs.IsError = false;
			OutArgs.Message = LoadPack.StringFormat("{0} facture(s) écrite(s) dans {1} : {2}", fichiers.Count, _Configuration.Dossier, string.Join(", ", fichiers));
		}
	}
}
