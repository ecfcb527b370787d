namespace RepGestionBase
{
	/// <summary>
	/// Tâche planifiée du service de réplication (table cron_tache) : le planificateur (CronTabHandler) la crée d'après
	/// sa classe, lui donne ses arguments et l'exécute quand elle est due.
	/// </summary>
	public abstract class CronTache
	{
		/// <summary>Nom du journal de la tâche.</summary>
		public virtual string LogName { get { return GetType().Name; } }

		/// <summary>La tâche écrit dans son propre journal (LogName) ; sinon dans celui du planificateur (CRON).</summary>
		public virtual bool ModernLog { get { return false; } }

		/// <summary>Niveau atteint par le journal d'une exécution (0 toujours, 1 avertissement, 2 erreur) à partir duquel
		/// ce journal est gardé avec la tâche.</summary>
		public virtual int LogSendTrigger { get { return 0; } }

		/// <summary>
		/// Relit les arguments de la tâche, enregistrés en XML avec elle.
		/// </summary>
		public abstract void SetArgs(string xml);

		/// <summary>
		/// Exceptions from Run are not caught here. The planner logs them, and the execution is
		/// kept as an error with the exception's message.
		/// </summary>
		protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

		/// <summary>
		/// Exécute la tâche ; son résultat est dans OutArgs.
		/// </summary>
		public void Execute(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			Run(ctx, OutArgs);
		}
	}
}
