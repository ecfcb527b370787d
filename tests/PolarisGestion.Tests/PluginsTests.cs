using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EditionsSpec.Common;
using EditionsSpec.Cron;
using PlugIns;
using RepGestionBase;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Le plug-in EditionsSpec, chargé par le service des tests (licence refusée), et ses cinq éditions planifiées.
	/// </summary>
	[Collection("Serveur")]
	public class PluginsTests : IClassFixture<VenteDeCaisse>
	{
		private readonly VenteDeCaisse _Vente;

		public PluginsTests(VenteDeCaisse vente)
		{
			_Vente = vente;
			// Starts the shared server for the "Serveur" collection. Its scheduler runs the tasks
			// inserted below.
			Base.DemarreServeur();
		}

		private static string Dossier()
		{
			// A fresh folder per call, so a folder that never appears proves the task wrote
			// nothing.
			return Path.Combine(Path.GetTempPath(), "polaris-editions-" + Guid.NewGuid().ToString("N"));
		}

		private static string Texte(string pdf)
		{
			// pdftotext must be on the PATH. "-" sends the text to standard output, which is read
			// in full before the process is disposed.
			using (Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
				return pdftotext.StandardOutput.ReadToEnd();
		}

		private static long Tache(ContexteMetier ctx, Type classe, string args)
		{
			// Setting prochaine_execution to LOCALTIMESTAMP makes the task due at once.
			return ctx.SqlQueryScalar<long>(string.Format("INSERT INTO cron_tache (libelle, classe, args, prochaine_execution) VALUES ('édition', '{0}', '{1}', LOCALTIMESTAMP) RETURNING no_cron_tache", classe.FullName, args), 0);
		}

		private static string Resultat(ContexteMetier ctx, long no)
		{
			// Stays null until the scheduler has run the task. After that it reads
			// "erreur|message", where erreur prints as true or false.
			return ctx.SqlQueryScalar<string>("SELECT erreur || '|' || message FROM cron_tache WHERE derniere_execution IS NOT NULL AND no_cron_tache = " + no, null);
		}

		[Fact]
		public void LesCinqTachesDontTroisRefuseesSousCetteLicence()
		{
			// Assert.Equal compares sequences, so the declared order of the five tasks matters
			// too.
			Assert.Equal(new[] { typeof(EditBrouillard), typeof(EditBon), typeof(EditBalanceClients), typeof(ExportPhotosModele), typeof(EditFactures) },
				new PlugInfos().Entries.OfType<PluginCronTache>().Select(t => t.TypeTache));
			string journal = File.ReadAllText(Path.Combine(Base.Daemon.Config.ZonePath, "logs", "SERVREP.log"));
			Assert.Contains("Plug-in EditionsSpec : 2 tâche(s) planifiée(s) acceptée(s), 3 refusée(s)", journal);
			Assert.Contains("tâche refusée « Edition de factures » (EditionsSpec.Cron.EditFactures), droit manquant à la licence : FACTURE_CLIENT", journal);

			// une tâche refusée que la base dit due n'est pas exécutée
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string dossier = Dossier();
				long no = Tache(ctx, typeof(EditFactures), "<CronArgsFactures><Dossier>" + dossier + "</Dossier></CronArgsFactures>");
				// Even a refused task gets a recorded run, carrying an error and no output.
				Assert.True(Base.Attend(() => Resultat(ctx, no) != null));
				Assert.Equal("true|La tâche EditionsSpec.Cron.EditFactures n'est pas exécutée : la licence n'accorde pas le droit FACTURE_CLIENT", Resultat(ctx, no));
				Assert.False(Directory.Exists(dossier));
			}
		}

		[Fact]
		public void LesEmplacementsDeRapportsOntLeurFormatParDefaut()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				Assert.Equal("{84ce4e59-c614-494b-b692-97d0352dca80}", ctx.UserParams.GetString("BON_CR_TYPE1_1"));
				Assert.Equal("{8a1538f9-cb95-4681-8cf6-e8b0f8837287}", ctx.UserParams.GetString("BON_CR_TYPE2_1"));
				// The second slot of this report type has no default format.
				Assert.Equal("", ctx.UserParams.GetString("BON_CR_TYPE2_2"));
				Assert.True(ctx.UserParams.GetBool("BI_PAUHT"));
				Assert.Equal(10, ctx.UserParams.GetInt32("BI_COMMENTS_SIZE"));
				// le rapport que le port d'impression demande par son nom prend le format de son emplacement
				string pdf = new CustomReports.CustomReport(ctx, "TICKET_CAISSE_DEFAUT").BuildAndRenderToPDF(ctx, null, null, null, true, false, new[] { "1" });
				// A report looked up by name picks up the format of its slot, shown on the last
				// line of the rendered text.
				Assert.EndsWith("format : {f867c36a-1f24-49d5-9230-ae240938193e}", Texte(pdf).Trim());
			}
		}

		[Fact]
		public void FeuilleDeJourneeEtBonsParLePlanificateur()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string dossier = Dossier();
				// The movement is dated yesterday, so the daily sheet covers yesterday to
				// yesterday and its file name repeats that date.
				string hier = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
				string bon = "REC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
				ctx.SqlQueryScalar("INSERT INTO bon_mouvement (numero, type_mouvement, date_mouvement, no_magasin) VALUES ('" + bon + "', 2, CURRENT_DATE - 1, " + _Vente.Magasin + ") RETURNING 1", 0);
				long brouillard = Tache(ctx, typeof(EditBrouillard), "<CronArgsBrouillard><Magasins><string>" + _Vente.Magasin + "</string></Magasins><Dossier>" + dossier + "</Dossier></CronArgsBrouillard>");
				long bons = Tache(ctx, typeof(EditBon), "<CronArgsBon><Type>Reception</Type><Dossier>" + dossier + "</Dossier></CronArgsBon>");
				Assert.True(Base.Attend(() => Resultat(ctx, brouillard) != null && Resultat(ctx, bons) != null));
				// A "false|" prefix means the run recorded no error.
				Assert.StartsWith("false|", Resultat(ctx, brouillard));
				Assert.StartsWith("false|", Resultat(ctx, bons));

				string feuille = Texte(Path.Combine(dossier, "Brouillard_" + hier + "_" + hier + ".pdf"));
				Assert.StartsWith("BrouillardCaisse\noptions : Caisse, Evolution_Fond\n", feuille);
				Assert.Contains("mags : " + _Vente.Magasin, feuille);
				string document = Texte(Path.Combine(dossier, "Bon_Reception_" + bon + ".pdf"));
				Assert.StartsWith("BON_CR_TYPE2_1\n", document);
				Assert.Contains("numero : " + bon, document);
				Assert.Contains("format : {8a1538f9-cb95-4681-8cf6-e8b0f8837287}", document);
			}
		}

		[Fact]
		public void PhotosBalanceEtFacturesAppeleesDirectement()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string dossier = Dossier();
				// One result object serves all three runs, so the final IsError check covers each
				// of them.
				CronTacheRunOutArgs resultat = new CronTacheRunOutArgs();

				string modele = "PHOTO" + Guid.NewGuid().ToString("N").Substring(0, 6);
				// A single statement chains photo, sequence, sequence link, model and a colour
				// criterion pointing at the sequence. The export names the file after the model
				// code with "_1.jpg" and copies the image bytes unchanged.
				ctx.SqlQueryScalar(@"WITH ph AS (INSERT INTO photo (md5, size, image) VALUES (md5(random()::text), 4, '\xffd8ffe0') RETURNING no_photo),
					sq AS (INSERT INTO sequencephoto (nom) VALUES ('essai') RETURNING no_sequencephoto),
					ls AS (INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) SELECT no_sequencephoto, no_photo, 0 FROM sq, ph),
					mo AS (INSERT INTO modele (code_modele, libelle) VALUES ('" + modele + @"', 'Modèle photographié') RETURNING no_modele)
					INSERT INTO critmod (no_modele, libelle, no_sequencephoto) SELECT no_modele, 'Noir', no_sequencephoto FROM mo, sq RETURNING 1", 0);
				ExportPhotosModele photos = new ExportPhotosModele();
				photos.SetArgs("<CronArgsExportPhotosModele><Dossier>" + dossier + "</Dossier></CronArgsExportPhotosModele>");
				photos.Execute(ctx, resultat);
				Assert.Equal(new byte[] { 0xff, 0xd8, 0xff, 0xe0 }, File.ReadAllBytes(Path.Combine(dossier, modele + "_1.jpg")));

				EditBalanceClients balance = new EditBalanceClients();
				balance.SetArgs("<CronArgsBalanceClients><Dossier>" + dossier + "</Dossier></CronArgsBalanceClients>");
				balance.Execute(ctx, resultat);
				Assert.Contains("Martin Claire : 80.00, 80.00, 0.00", Texte(Path.Combine(dossier, "BalanceClients_" + DateTime.Today.ToString("yyyy-MM-dd") + ".pdf")));

				string facture = "FA-" + Guid.NewGuid().ToString("N").Substring(0, 8);
				// The invoice points at the fixture's sale, which is where the 80.00 total comes
				// from.
				ctx.SqlQueryScalar("INSERT INTO facture (numero, no_ligvte, date_facture) VALUES ('" + facture + "', " + _Vente.Vente + ", CURRENT_DATE - 1) RETURNING 1", 0);
				EditFactures factures = new EditFactures();
				factures.SetArgs("<CronArgsFactures><Dossier>" + dossier + "</Dossier></CronArgsFactures>");
				factures.Execute(ctx, resultat);
				string document = Texte(Path.Combine(dossier, "Facture_" + facture + ".pdf"));
				Assert.StartsWith("FACTURE_DETAIL_1\n", document);
				Assert.Contains("total_ttc : 80.00", document);
				Assert.False(resultat.IsError);
			}
		}
	}
}
