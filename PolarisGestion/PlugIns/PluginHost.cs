using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using LoadResources;
using RepGestionBase.Replication;

namespace PlugIns
{
	/// <summary>
	/// L'hôte des plug-ins du service : il charge les plug-ins du programme (ceux de la bibliothèque Polaris), leur fait déclarer leurs paramètres dans ceux du
	/// service et inscrit leurs tâches planifiées au planificateur, qui refuse celles dont la licence n'accorde pas
	/// les droits.
	/// </summary>
	public class PluginHost
	{
		private readonly ReplicationDaemon _Daemon;

		public PluginHost(ReplicationDaemon daemon)
		{
			_Daemon = daemon;
		}

		/// <summary>
		/// Charge les plug-ins et les inscrit ; le journal donne chaque plug-in, ses tâches acceptées et ses tâches
		/// refusées avec les droits qui leur manquent.
		/// </summary>
		public void Start(ULog journal)
		{
			// Each plug-in declares its parameters before its entries are read.
			foreach (Plugin plugin in Charge())
			{
				plugin.SetParamsList(_Daemon.Params);
				List<string> acceptees = new List<string>(), refusees = new List<string>();
				foreach (PluginCronTache tache in plugin.Entries.OfType<PluginCronTache>())
				{
					IOLicence.CSTRights[] manquants = tache.Droits.Where(d => !_Daemon.Licence.HasRight(d)).ToArray();
					// Refused tasks are still handed to the scheduler, together with their missing
					// rights; an empty array means the task is accepted.
					_Daemon.CronTab.Enregistre(tache, manquants);
					if (manquants.Length == 0)
						acceptees.Add(LoadPack.StringFormat("tâche acceptée « {0} » ({1})", tache.Titre, tache.TypeTache.FullName));
					else
						refusees.Add(LoadPack.StringFormat("tâche refusée « {0} » ({1}), droit manquant à la licence : {2}", tache.Titre, tache.TypeTache.FullName, string.Join(", ", manquants)));
				}
				// A summary comes first, then one line per task: accepted tasks as info, refused
				// tasks as warnings.
				journal.Info(LoadPack.Translate("Plug-in {0} : {1} tâche(s) planifiée(s) acceptée(s), {2} refusée(s)"), plugin.Name, acceptees.Count, refusees.Count);
				foreach (string ligne in acceptees)
					journal.Info(LoadPack.Translate("Plug-in {0} : {1}"), plugin.Name, ligne);
				foreach (string ligne in refusees)
					journal.Warning(LoadPack.Translate("Plug-in {0} : {1}"), plugin.Name, ligne);
			}
		}

		/// <summary>
		/// Une instance de chaque classe concrète dérivée de Plugin de la bibliothèque Polaris.
		/// </summary>
		private static IEnumerable<Plugin> Charge()
		{
			// Only this assembly is scanned. Each concrete subclass needs a public parameterless
			// constructor, or CreateInstance throws. ToList builds all the instances once.
			return typeof(Plugin).Assembly.GetTypes()
				.Where(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract)
				.Select(t => (Plugin)Activator.CreateInstance(t))
				.ToList();
		}
	}
}
