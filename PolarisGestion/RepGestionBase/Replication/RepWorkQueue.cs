/*
 * Stores deferred work items as XML rows in rep_queued_work and runs them once their date has
 * passed. Enqueue inserts the serialized work. A background loop started by Start calls Traite
 * about once a second. Traite claims due rows by setting their state to 1 and runs each work on
 * its own thread. _EnCours caps how many works of one ProcessType run at a time. Execute records
 * state 2 or 3 for each work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using logger;
using LoadResources;
using RepCommon;
using TemplateObjet;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// File des travaux du service (rep_queued_work) : chaque travail (RepQueuedWork) y est enregistré en XML avec sa
	/// date, puis exécuté une fois cette date venue, sans plus de MaxProcessOfThisType travaux d'un même type à la fois.
	/// </summary>
	public class RepWorkQueue
	{
		private readonly ReplicationDaemon _Daemon;
		private readonly ManualResetEvent _Arret = new ManualResetEvent(false);
		/// <summary>
		/// Counts the running works per ProcessType. Traite raises a count under the same lock as
		/// the cap check, and Execute lowers it in its finally block. A missing key counts as 0.
		/// </summary>
		private readonly Dictionary<string, int> _EnCours = new Dictionary<string, int>();
		/// <summary>
		/// Holds the worker threads so Stop can join them; finished threads are pruned each time a
		/// new one is added.
		/// </summary>
		private readonly List<Thread> _Travaux = new List<Thread>();
		/// <summary>
		/// Shared by the loop and every running work, so the single Cancel in Stop reaches all of
		/// them. Start replaces it so that a restarted queue does not keep a cancelled one.
		/// </summary>
		private ProgressTraitment _Traitment = new ProgressTraitment();
		private Thread _Thread;

		public RepWorkQueue(ReplicationDaemon daemon)
		{
			_Daemon = daemon;
		}

		/// <summary>
		/// Met le travail en file pour sa date ; false si le travail refuse d'y aller (OnEnqueue).
		/// </summary>
		public bool Enqueue(ProgressTraitment traitment, RepQueuedWork work, DateTime executionDate)
		{
			using (ContexteReplicateur ctx = _Daemon.CreateContext(traitment))
			{
				if (!work.OnEnqueue(traitment, ctx.SqlConnection, _Daemon))
					return false;
				StringWriter xml = new StringWriter();
				new XmlSerializer(work.GetType()).Serialize(xml, work);
				// The class column holds the full type name plus the assembly name, so
				// Type.GetType in Traite can load the type. RETURNING gives the new row number, or
				// 0 when no row comes back.
				long no = ctx.SqlQueryScalar(string.Format("INSERT INTO rep_queued_work (process_type, classe, xml, execution_date) VALUES ('{0}', '{1}', '{2}', '{3}') RETURNING no_rep_queued_work",
					StringSQL.AddSlash(work.ProcessType), StringSQL.AddSlash(work.GetType().FullName + ", " + work.GetType().Assembly.GetName().Name),
					StringSQL.AddSlash(xml.ToString()), StringSQL.FormatSQLDateTime(executionDate)), 0L);
				work.SetFromBase(no, executionDate);
				return true;
			}
		}

		public void Start()
		{
			_Arret.Reset();
			_Traitment = new ProgressTraitment();
			_Thread = new Thread(() =>
			{
				// Runs a pass at once, then waits up to one second. WaitOne returns true once Stop
				// sets the event, which ends the loop. A failing pass is only logged.
				do
				{
					try
					{
						Traite();
					}
					catch (Exception e)
					{
						_Daemon.Logs.CreateLogOperation("WORKQUEUE").Error(e);
					}
				}
				while (!_Arret.WaitOne(1000));
			}) { IsBackground = true, Name = "RepWorkQueue" };
			_Thread.Start();
		}

		public void Stop()
		{
			// Cancels before joining so running works can stop. The loop is joined before the
			// workers because once it has ended no new thread can be added to _Travaux.
			_Arret.Set();
			_Traitment.Cancel();
			if (_Thread != null)
				_Thread.Join();
			lock (_Travaux)
				_Travaux.ForEach(t => t.Join());
		}

		/// <summary>
		/// Lance les travaux arrivés à leur date dont le type n'a pas déjà son nombre de travaux en cours.
		/// </summary>
		private void Traite()
		{
			// All due rows are read before any UPDATE, so the statements below run on this
			// connection after the reader has finished.
			List<object[]> lignes = new List<object[]>();
			using (ContexteReplicateur ctx = _Daemon.CreateContext(_Traitment))
			{
				ctx.SQLReader("SELECT no_rep_queued_work, classe, xml, execution_date FROM rep_queued_work WHERE etat = 0 AND execution_date <= LOCALTIMESTAMP ORDER BY execution_date, no_rep_queued_work",
					r => lignes.Add(new object[] { r.DataReader.GetInt64(0), r.DataReader.GetString(1), r.DataReader.GetString(2), r.DataReader.GetDateTime(3) }));
				List<RepQueuedWork> dus = new List<RepQueuedWork>();
				foreach (object[] ligne in lignes)
				{
					try
					{
						RepQueuedWork work = (RepQueuedWork)new XmlSerializer(Type.GetType((string)ligne[1], true)).Deserialize(new StringReader((string)ligne[2]));
						work.SetFromBase((long)ligne[0], (DateTime)ligne[3]);
						dus.Add(work);
					}
					catch (Exception e)
					{
						_Daemon.Logs.CreateLogOperation("WORKQUEUE").Error(e, LoadPack.Translate("Travail n°{0} illisible"), ligne[0]);
						ctx.SqlQueryScalar(string.Format("UPDATE rep_queued_work SET etat = 3, message = '{0}' WHERE no_rep_queued_work = {1}", StringSQL.AddSlash(e.Message), ligne[0]), 0);
					}
				}
				foreach (RepQueuedWork work in dus)
				{
					lock (_EnCours)
					{
						int enCours;
						_EnCours.TryGetValue(work.ProcessType, out enCours);
						// With MaxProcessOfThisType 2 and two works of that type running, a third
						// one stays in state 0 and is retried on a later pass. The UPDATE runs
						// only under the cap and claims the row only if it is still in state 0;
						// otherwise it returns 0.
						if (enCours >= work.MaxProcessOfThisType || ctx.SqlQueryScalar("UPDATE rep_queued_work SET etat = 1 WHERE etat = 0 AND no_rep_queued_work = " + work.NoWork + " RETURNING 1", 0) == 0)
							continue;
						_EnCours[work.ProcessType] = enCours + 1;
					}
					Thread fil = new Thread(() => Execute(work)) { IsBackground = true, Name = "RepQueuedWork " + work.NoWork };
					lock (_Travaux)
					{
						_Travaux.RemoveAll(t => !t.IsAlive);
						_Travaux.Add(fil);
					}
					fil.Start();
				}
			}
		}

		/// <summary>
		/// Exécute le travail et note son issue : état 2 fait, 3 en erreur (avec le message).
		/// </summary>
		private void Execute(RepQueuedWork work)
		{
			ULog log = _Daemon.Logs.CreateLogOperation("WORKQUEUE");
			int etat = 2;
			string message = "";
			try
			{
				using (log.DoAndLog(LoadPack.Translate("Travail n°{0} « {1} » ({2})"), work.NoWork, work.GetWorkTitle(), work.ProcessType))
					work.Run(_Traitment, _Daemon, work.ExecutionDate);
			}
			catch (Exception e)
			{
				log.Error(e, LoadPack.Translate("Travail n°{0} en erreur"), work.NoWork);
				etat = 3;
				message = e.Message;
			}
			finally
			{
				// Frees the slot even when Run throws, before the outcome is written.
				lock (_EnCours)
					_EnCours[work.ProcessType]--;
			}
			log.Info(LoadPack.Translate("Travail n°{0} {1}"), work.NoWork, etat == 2 ? LoadPack.Translate("terminé") : LoadPack.Translate("en erreur : ") + message);
			// Uses a new ProgressTraitment rather than the shared one that Stop cancels.
			using (ContexteReplicateur ctx = _Daemon.CreateContext(new ProgressTraitment()))
				ctx.SqlQueryScalar(string.Format("UPDATE rep_queued_work SET etat = {0}, message = '{1}' WHERE no_rep_queued_work = {2}", etat, StringSQL.AddSlash(message), work.NoWork), 0);
		}
	}
}
