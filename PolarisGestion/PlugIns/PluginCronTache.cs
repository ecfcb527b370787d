using System;

namespace PlugIns
{
	/// <summary>
	/// Une tâche planifiée qu'apporte un plug-in : son titre, sa classe (une RepGestionBase.CronTache, celle que nomment
	/// les lignes de cron_tache), le nom du contrôle qui règle ses arguments, le groupe de menu où elle se range et les
	/// droits de licence qu'elle demande.
	/// </summary>
	public class PluginCronTache : PluginEntry
	{
		public readonly string Titre;
		/// <summary>
		/// Must not be null: PluginHost writes its FullName to the log.
		/// </summary>
		public readonly Type TypeTache;
		public readonly string ControleConfiguration;
		public readonly string Menu;
		/// <summary>Les droits que la licence doit accorder pour que la tâche soit exécutée ; aucun si vide.</summary>
		public readonly IOLicence.CSTRights[] Droits;

		/// <summary>
		/// No rights means an empty array, so the task is accepted under any licence.
		/// </summary>
		public PluginCronTache(string titre, Type typeTache, string controleConfiguration, string menu)
			: this(titre, typeTache, controleConfiguration, menu, new IOLicence.CSTRights[0])
		{
		}

		public PluginCronTache(string titre, Type typeTache, string controleConfiguration, string menu, IOLicence.CSTRights[] droits)
		{
			Titre = titre;
			TypeTache = typeTache;
			ControleConfiguration = controleConfiguration;
			Menu = menu;
			// Stored as given; it must not be null, because PluginHost enumerates it.
			Droits = droits;
		}
	}
}
