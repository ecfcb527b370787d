using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using logger;
using LoadResources;
using norroZo.Utilitaire;
using PlugIns;
using RepCommon;
using TemplateObjet;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Planificateur du service : exécute l'une après l'autre les tâches de cron_tache dont l'heure est venue, chacune
	/// avec un contexte du service et son journal, et garde leur résultat (erreur, message, journal) avec elles. Une tâche
	/// d'un plug-in dont la licence n'accorde pas les droits n'est jamais exécutée : son exécution est gardée en erreur.
	/// </summary>
	public class CronTabHandler
	{
		private readonly ReplicationDaemon _Daemon;
		/// <summary>
		/// Stops the loop and also serves as the one-second wait between passes, so Stop does not
		/// wait out a full second.
		/// </summary>
		private readonly ManualResetEvent _Arret = new ManualResetEvent(false);
		private ProgressTraitment _Traitment = new ProgressTraitment();
		private Thread _Thread;
		/// <summary>Les classes des tâches des plug-ins, avec les droits qui leur manquent (aucun : tâche acceptée).</summary>
		private readonly Dictionary<Type, IOLicence.CSTRights[]> _TachesPlugins = new Dictionary<Type, IOLicence.CSTRights[]>();

		public CronTabHandler(ReplicationDaemon daemon)
		{
			_Daemon = daemon;
		}

		/// <summary>
		/// Inscrit la tâche d'un plug-in, acceptée si aucun droit ne lui manque, refusée sinon. À faire avant Start.
		/// </summary>
		public void Enregistre(PluginCronTache tache, IOLicence.CSTRights[] droitsManquants)
		{
			// The thread reads this dictionary without a lock, hence registering before Start.
			_TachesPlugins[tache.TypeTache] = droitsManquants;
		}

		public void Start()
		{
			_Arret.Reset();
			// A new one each time, so the one cancelled by the last Stop is not reused.
			_Traitment = new ProgressTraitment();
			_Thread = new Thread(() =>
			{
				do
				{
					try
					{
						// Due tasks run back to back until none is left or Stop is called; then
						// the thread waits a second.
						while (!_Arret.WaitOne(0) && ExecuteSuivante())
						{
						}
					}
					catch (Exception e)
					{
						// The error is logged and the loop goes on, so the thread never ends on an
						// exception.
						_Daemon.Logs.CreateLogOperation("CRON").Error(e);
					}
				}
				while (!_Arret.WaitOne(1000));
			}) { IsBackground = true, Name = "CronTab" };
			_Thread.Start();
		}

		public void Stop()
		{
			_Arret.Set();
			// Cancel reaches a running task through its ProgressTraitment. Join waits for that
			// task to end.
			_Traitment.Cancel();
			if (_Thread != null)
				_Thread.Join();
		}

		/// <summary>
		/// Prend la prochaine tâche due (sa prochaine heure passe à la suivante de sa période, ou à NULL) et l'exécute ;
		/// false s'il n'y en a pas.
		/// </summary>
		private bool ExecuteSuivante()
		{
			long no = 0;
			string libelle = "", classe = "", args = "";
			CronTabOptions options = 0;
			bool enRetard = false;
			// SKIP LOCKED keeps two services from taking the same task. The next time is written
			// before the task runs, so a failing task is not taken again at once. With prevue
			// 10:00, a period of 15 minutes and now 10:40: floor(40 / 15) + 1 = 3, so 10:45.
			// Missed runs are not replayed. A period of 0 or less gives NULL, and the task is
			// never due again. A task more than a minute behind counts as late.
			using (ContexteReplicateur ctx = _Daemon.CreateContext(_Traitment))
				ctx.SQLReader(@"WITH due AS (SELECT no_cron_tache, prochaine_execution AS prevue FROM cron_tache
						WHERE quarantaine = 0 AND prochaine_execution <= LOCALTIMESTAMP ORDER BY prochaine_execution LIMIT 1 FOR UPDATE SKIP LOCKED)
					UPDATE cron_tache c SET prochaine_execution = CASE WHEN c.periode > 0 THEN due.prevue
						+ make_interval(mins => c.periode * (floor(extract(epoch FROM LOCALTIMESTAMP - due.prevue) / 60 / c.periode)::int + 1)) END
					FROM due WHERE c.no_cron_tache = due.no_cron_tache
					RETURNING c.no_cron_tache, c.libelle, c.classe, c.args, c.options, LOCALTIMESTAMP - due.prevue > interval '1 minute'", r =>
				{
					no = r.DataReader.GetInt64(0);
					libelle = r.DataReader.GetString(1);
					classe = r.DataReader.GetString(2);
					// libelle, classe and args must not be NULL: GetString throws on NULL.
					args = r.DataReader.GetString(3);
					options = (CronTabOptions)r.DataReader.GetInt32(4);
					enRetard = r.DataReader.GetBoolean(5);
				});
			// no stays 0 when no task is due.
			if (no == 0)
				return false;

			CronTache tache = null;
			Exception erreur = null;
			try
			{
				// Plug-in types are matched on FullName, then the type is looked up in this
				// assembly; any other type needs a name Type.GetType can resolve, or it throws.
				Type type = _TachesPlugins.Keys.FirstOrDefault(t => t.FullName == classe) ?? typeof(CronTache).Assembly.GetType(classe) ?? Type.GetType(classe, true);
				IOLicence.CSTRights[] manquants;
				// A missing right turns into an error kept like a failed run; the task is never
				// created.
				if (_TachesPlugins.TryGetValue(type, out manquants) && manquants.Length > 0)
					erreur = new LException(LoadPack.Translate("La tâche {0} n'est pas exécutée : la licence n'accorde pas le droit {1}"), classe, string.Join(", ", manquants));
				else
				{
					tache = (CronTache)Activator.CreateInstance(type);
					tache.SetArgs(args);
				}
			}
			catch (Exception e)
			{
				erreur = new LException(e, LoadPack.Translate("La tâche {0} ne peut pas être créée"), classe);
			}
			// A task that could not be created always logs into CRON.
			ULog journal = _Daemon.Logs.CreateLogOperation(tache != null && tache.ModernLog ? tache.LogName : "CRON");
			// The next time has already moved on. Nothing else is written: derniere_execution and
			// message stay, and DeleteAfterExecution does not remove the row.
			if (enRetard && options.HasFlag(CronTabOptions.DoNotIfInLate))
			{
				journal.Info(LoadPack.Translate("Tâche n°{0} « {1} » : heure manquée, elle n'est pas exécutée"), no, libelle);
				return true;
			}

			// The journal file can hold earlier runs (CRON is shared); only the part written from
			// this offset is kept.
			long debut = File.Exists(journal.FilePath) ? new FileInfo(journal.FilePath).Length : 0;
			CronTacheRunOutArgs OutArgs = new CronTacheRunOutArgs();
			using (ContexteReplicateur ctx = new ContexteReplicateur(_Daemon, _Daemon.SqlPool.GetConnection(_Traitment), journal, _Traitment))
			using (ctx.Logs.DoAndLog(LoadPack.Translate("Tâche n°{0} « {1} » ({2})"), no, libelle, classe))
			{
				ctx.Logs.DebugMode = options.HasFlag(CronTabOptions.DebugMode);
				try
				{
					if (erreur != null)
						throw erreur;
					tache.Execute(ctx, OutArgs);
				}
				catch (Exception e)
				{
					// A task that already logged its error is not logged twice.
					if (!ctx.Logs.HasErrors)
						ctx.Logs.Error(e);
					OutArgs.IsError = true;
					OutArgs.Message = e.Message;
				}
				ctx.Logs.Info(LoadPack.Translate("Résultat : {0}{1}"), OutArgs.IsError ? LoadPack.Translate("erreur, ") : "", OutArgs.Message);
			}

			int niveau = journal.HasErrors ? 2 : journal.HasWarning ? 1 : 0;
			string texte = null;
			// The threshold is 0 for a task that could not be created, so its journal is always
			// kept.
			if (niveau >= (tache != null ? tache.LogSendTrigger : 0))
				using (FileStream fichier = new FileStream(journal.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// ReadWrite sharing because the logger may still hold the file open.
					fichier.Position = debut;
					texte = new StreamReader(fichier).ReadToEnd();
				}
			// The bool is written as True or False, which PostgreSQL takes as a boolean.
			// SqlQueryScalar only runs the statement here, and its 0 is discarded.
			using (ContexteReplicateur ctx = _Daemon.CreateContext(_Traitment))
				ctx.SqlQueryScalar(options.HasFlag(CronTabOptions.DeleteAfterExecution)
					? "DELETE FROM cron_tache WHERE no_cron_tache = " + no
					: string.Format("UPDATE cron_tache SET derniere_execution = LOCALTIMESTAMP, erreur = {0}, message = '{1}', journal = {2} WHERE no_cron_tache = {3}",
						OutArgs.IsError, StringSQL.AddSlash(OutArgs.Message), texte == null ? "NULL" : "'" + StringSQL.AddSlash(texte) + "'", no), 0);
			return true;
		}
	}
}
