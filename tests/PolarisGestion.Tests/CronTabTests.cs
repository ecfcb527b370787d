/*
 * Tests the server's scheduled tasks (cron_tache rows) and its queue of deferred works
 * (rep_queued_work). Each test starts the shared server, inserts rows or enqueues works, then
 * polls with Base.Attend until the daemon has processed them. TacheEssai and TravailEssai are the
 * types the daemon runs: the first echoes or fails on its XML arguments, the second writes start
 * and end lines to a file so that run count and overlap can be checked. Resultat stays null until
 * derniere_execution is set, and the polls wait on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NetworkLayer.Comm;
using norroZo.Utilitaire;
using RepCommon;
using RepGestionBase;
using sydaZo.PrestaShop.Cron;
using TemplateObjet;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Field names match the XML elements of the args column, as in
	/// &lt;ArgsEssai&gt;&lt;Texte&gt;bonjour&lt;/Texte&gt;&lt;/ArgsEssai&gt;.
	/// </summary>
	public class ArgsEssai : SerializableXml<ArgsEssai>
	{
		public string Texte = "";
		public bool Echoue;
	}

	/// <summary>
	/// Tâche d'essai : écrit son texte au journal et le rend comme message, ou échoue.
	/// </summary>
	public class TacheEssai : CronTacheWithArgs<ArgsEssai>
	{
		/// <summary>
		/// A thrown LException is what marks the row with erreur = true and its formatted text as
		/// message, as in "Échec voulu : x". Otherwise the logged line ends up in the journal
		/// column and the text in message.
		/// </summary>
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (_Configuration.Echoue)
				throw new LException("Échec voulu : {0}", _Configuration.Texte);
			ctx.Logs.Info("Texte reçu : {0}", _Configuration.Texte);
			OutArgs.Message = _Configuration.Texte;
		}
	}

	/// <summary>
	/// Travail d'essai : note son début et sa fin dans un fichier, avec une pause entre les deux.
	/// </summary>
	public class TravailEssai : RepQueuedWork
	{
		/// <summary>
		/// Fichier is the shared output file, and Pause is the sleep in milliseconds between the
		/// start and end lines.
		/// </summary>
		public string Fichier;
		public int Pause;

		public override string GetWorkTitle()
		{
			return "Essai";
		}

		/// <summary>
		/// A negative pause throws after the start line but before the end line, which puts the
		/// work in state 3 with the exception text as its message. Tests keep only the first two
		/// words of each line, so the ISO timestamp does not affect comparisons.
		/// </summary>
		public override void Run(ProgressTraitment traitment, VNWDaemon daemon, DateTime ExecutionDate)
		{
			File.AppendAllText(Fichier, string.Format("debut {0} {1:O}\n", NoWork, DateTime.Now));
			if (Pause < 0)
				throw new InvalidOperationException("pause négative");
			Thread.Sleep(Pause);
			File.AppendAllText(Fichier, string.Format("fin {0}\n", NoWork));
		}
	}

	[Collection("Serveur")]
	public class CronTabTests
	{
		/// <summary>
		/// prochaine is a raw SQL expression, and options is stored as its integer value. Only args
		/// is escaped with AddSlash. The tests read periode as minutes: due 30 s ago with period
		/// 60, the next run is about 59.5 minutes ahead.
		/// </summary>
		private static long Tache(ContexteMetier ctx, string classe, string args, CronTabOptions options, string prochaine, int periode = 0)
		{
			return ctx.SqlQueryScalar<long>(string.Format("INSERT INTO cron_tache (libelle, classe, args, options, prochaine_execution, periode) VALUES ('essai', '{0}', '{1}', {2}, {3}, {4}) RETURNING no_cron_tache",
				classe, StringSQL.AddSlash(args), (int)options, prochaine, periode), 0);
		}

		/// <summary>
		/// Returns erreur|message|journal|is-next-run-in-future, or null while the task has never
		/// run. Tests split the result on '|'.
		/// </summary>
		private static string Resultat(ContexteMetier ctx, long no)
		{
			string resultat = null;
			ctx.SQLReader("SELECT erreur, message, journal, prochaine_execution > LOCALTIMESTAMP FROM cron_tache WHERE derniere_execution IS NOT NULL AND no_cron_tache = " + no,
				r => resultat = string.Join("|", r.DataReader.GetBoolean(0), r.DataReader.GetString(1), r.DataReader.GetString(2), r.DataReader.GetString(3)));
			return resultat;
		}

		[Fact]
		public void UneTacheDueEstExecuteeEtSonResultatGarde()
		{
			Base.DemarreServeur();
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				// The class name carries the test assembly name so the daemon can load TacheEssai
				// from it.
				long no = Tache(ctx, typeof(TacheEssai).FullName + ", PolarisGestion.Tests", "<ArgsEssai><Texte>bonjour</Texte></ArgsEssai>", 0, "LOCALTIMESTAMP - interval '30 seconds'", 60);
				Assert.True(Base.Attend(() => Resultat(ctx, no) != null));
				string[] resultat = Resultat(ctx, no).Split('|');
				Assert.Equal("False", resultat[0]);
				Assert.Equal("bonjour", resultat[1]);
				Assert.Contains("Texte reçu : bonjour", resultat[2]);
				// périodique : la prochaine exécution est à l'heure prévue plus une période
				Assert.Equal("True", resultat[3]);
				// The window of 29 to 60 minutes allows for the 30 s offset and for the polling
				// time.
				Assert.Equal(1, ctx.SqlQueryScalar<int>("SELECT COUNT(*) FROM cron_tache WHERE no_cron_tache = " + no + " AND prochaine_execution - LOCALTIMESTAMP BETWEEN interval '29 minutes' AND interval '60 minutes'", 0));
			}
		}

		[Fact]
		public void PrestaShopCronSArreteALaLicence()
		{
			Base.DemarreServeur();
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				// The licence used by these tests has no PrestaShop bridge option. The next
				// assertion checks that the licence was actually requested.
				Assert.Equal(0, ctx.IOLicence.GetOptionNb(IOLicence.IOLicenceOptions.BridgePrestaShop));
				Assert.True(Base.Licences.Demandes > 0);
				long no = Tache(ctx, typeof(PrestaShopCron).FullName, "<PrestaShopCronArgs><No_Site>1</No_Site></PrestaShopCronArgs>", 0, "LOCALTIMESTAMP");
				Assert.True(Base.Attend(() => Resultat(ctx, no) != null));
				string[] resultat = Resultat(ctx, no).Split('|');
				Assert.Equal("True", resultat[0]);
				Assert.Equal("Vous ne disposez pas de l'option de pont PrestaShop, la tâche de synchronisation est désactivée.", resultat[1]);
				Assert.Contains("option de pont PrestaShop", resultat[2]);
				// An empty fourth field means no next run later than now is reported for the
				// disabled task.
				Assert.Equal("", resultat[3]);
				// The refusal is also written to logs/prestashop.log under the daemon's zone path.
				Assert.Contains("option de pont PrestaShop", File.ReadAllText(Path.Combine(Base.Daemon.Config.ZonePath, "logs", "prestashop.log")));
			}
		}

		[Fact]
		public void ErreursEtOptionsDesTaches()
		{
			Base.DemarreServeur();
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string essai = typeof(TacheEssai).FullName + ", PolarisGestion.Tests";
				long echec = Tache(ctx, essai, "<ArgsEssai><Texte>x</Texte><Echoue>true</Echoue></ArgsEssai>", 0, "LOCALTIMESTAMP");
				long inconnue = Tache(ctx, "Polaris.TacheInconnue", "", 0, "LOCALTIMESTAMP");
				// DoNotIfInLate with a run due 2 hours ago and a 1440-minute period must be
				// skipped and moved to the next day.
				long enRetard = Tache(ctx, essai, "<ArgsEssai><Texte>en retard</Texte></ArgsEssai>", CronTabOptions.DoNotIfInLate, "LOCALTIMESTAMP - interval '2 hours'", 1440);
				long unique = Tache(ctx, essai, "<ArgsEssai><Texte>une fois</Texte></ArgsEssai>", CronTabOptions.DeleteAfterExecution, "LOCALTIMESTAMP");
				long future = Tache(ctx, essai, "", 0, "LOCALTIMESTAMP + interval '1 hour'");

				// The wait ends when both failing tasks have run, when neither the late nor the
				// one-shot task is still due, and when the one-shot row has been deleted by
				// DeleteAfterExecution.
				Assert.True(Base.Attend(() => Resultat(ctx, echec) != null && Resultat(ctx, inconnue) != null
					&& ctx.SqlQueryScalar<int>("SELECT COUNT(*) FROM cron_tache WHERE no_cron_tache IN (" + enRetard + ", " + unique + ") AND prochaine_execution <= LOCALTIMESTAMP", -1) == 0
					&& ctx.SqlQueryScalar<int>("SELECT COUNT(*) FROM cron_tache WHERE no_cron_tache = " + unique, -1) == 0));
				Assert.StartsWith("True|Échec voulu : x|", Resultat(ctx, echec));
				// An unresolvable class name is reported as an error on the row, with no exception
				// reaching the test.
				Assert.StartsWith("True|La tâche Polaris.TacheInconnue ne peut pas être créée|", Resultat(ctx, inconnue));
				// heure manquée : pas d'exécution, la prochaine est le lendemain
				Assert.Null(Resultat(ctx, enRetard));
				// Skipped, not run: the next run lands more than 21 hours ahead, i.e. the
				// following day.
				Assert.Equal(1, ctx.SqlQueryScalar<int>("SELECT COUNT(*) FROM cron_tache WHERE no_cron_tache = " + enRetard + " AND prochaine_execution > LOCALTIMESTAMP + interval '21 hours'", 0));
				// A task due in an hour must stay untouched, and its empty args are never parsed.
				Assert.Null(Resultat(ctx, future));
			}
		}

		private static List<string> Lignes(string fichier)
		{
			return File.Exists(fichier) ? File.ReadAllLines(fichier).ToList() : new List<string>();
		}

		/// <summary>
		/// Returns the work's state, or -1 when the row is missing. The tests wait for 2 after
		/// success and 3 after failure.
		/// </summary>
		private static int Etat(ContexteMetier ctx, long no)
		{
			return ctx.SqlQueryScalar("SELECT etat FROM rep_queued_work WHERE no_rep_queued_work = " + no, -1);
		}

		[Fact]
		public void UnTravailEnFileSExecuteUneFoisASaDate()
		{
			Base.DemarreServeur();
			string fichier = Path.GetTempFileName();
			TravailEssai travail = new TravailEssai { Fichier = fichier };
			// Scheduled 4 s ahead. After 2 s the file must still be empty, so the work did not run
			// early.
			Assert.True(Base.Daemon.WorkQueue.Enqueue(new ProgressTraitment(), travail, DateTime.Now.AddSeconds(4)));
			Assert.True(travail.NoWork > 0);
			Thread.Sleep(2000);
			Assert.Empty(Lignes(fichier));
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				Assert.True(Base.Attend(() => Etat(ctx, travail.NoWork) == 2));
				// The extra 2 s wait gives a second run time to appear; exactly one start/end pair
				// proves it ran once.
				Thread.Sleep(2000);
				Assert.Equal(new[] { "debut " + travail.NoWork, "fin " + travail.NoWork }, Lignes(fichier).Select(l => string.Join(" ", l.Split(' ').Take(2))));

				TravailEssai echec = new TravailEssai { Fichier = fichier, Pause = -1 };
				// Pause = -1 makes Run throw, so this work ends in state 3.
				Base.Daemon.WorkQueue.Enqueue(new ProgressTraitment(), echec, DateTime.Now);
				Assert.True(Base.Attend(() => Etat(ctx, echec.NoWork) == 3));
				Assert.Equal("pause négative", ctx.SqlQueryScalar("SELECT message FROM rep_queued_work WHERE no_rep_queued_work = " + echec.NoWork, ""));
			}
		}

		[Fact]
		public void DeuxTravauxDUnTypeNeSeChevauchentPas()
		{
			Base.DemarreServeur();
			string fichier = Path.GetTempFileName();
			// Two works of the same type, each sleeping 1.5 s, are enqueued for the same moment.
			TravailEssai premier = new TravailEssai { Fichier = fichier, Pause = 1500 };
			TravailEssai second = new TravailEssai { Fichier = fichier, Pause = 1500 };
			Base.Daemon.WorkQueue.Enqueue(new ProgressTraitment(), premier, DateTime.Now);
			Base.Daemon.WorkQueue.Enqueue(new ProgressTraitment(), second, DateTime.Now);
			using (ContexteReplicateur ctx = Base.Contexte())
				Assert.True(Base.Attend(() => Etat(ctx, premier.NoWork) == 2 && Etat(ctx, second.NoWork) == 2));
			// The lines must come in strict sequence, start and end of the first before the start
			// of the second. Interleaved lines would mean the two ran at once.
			Assert.Equal(new[] { "debut " + premier.NoWork, "fin " + premier.NoWork, "debut " + second.NoWork, "fin " + second.NoWork },
				Lignes(fichier).Select(l => string.Join(" ", l.Split(' ').Take(2))));
		}
	}
}
