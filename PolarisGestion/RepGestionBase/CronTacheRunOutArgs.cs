namespace RepGestionBase
{
	/// <summary>
	/// Résultat d'une exécution de tâche planifiée, gardé avec la tâche.
	/// </summary>
	public class CronTacheRunOutArgs
	{
		public bool IsError;
		/// <summary>
		/// Empty rather than null, because the planner writes it into the task's row and journal.
		/// </summary>
		public string Message = "";
	}
}
