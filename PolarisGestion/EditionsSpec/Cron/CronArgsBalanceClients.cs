using System;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Les arguments de la tâche de la balance clients : la date de la balance et le dossier où écrire le document.
	/// </summary>
	public class CronArgsBalanceClients : SerializableXml<CronArgsBalanceClients>
	{
		/// <summary>La balance compte les ventes et les règlements jusqu'à ce jour compris ; sans elle, le jour de l'exécution.</summary>
		public DateTime? DateBalance;
		/// <summary>
		/// Must not be blank, or the task throws; the folder is created if missing.
		/// </summary>
		public string Dossier = "";
	}
}
