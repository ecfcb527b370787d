using System.Data;
using logger;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepGestionBase
{
	/// <summary>
	/// Contexte métier d'un traitement du service de réplication.
	/// </summary>
	public class ContexteReplicateur : ContexteMetier
	{
		public readonly ReplicationDaemon Daemon;

		/// <summary>
		/// The pool, cache and node number all come from the daemon.
		/// </summary>
		public ContexteReplicateur(ReplicationDaemon daemon, IDbConnection sqlConnection, ULog logs, ProgressTraitment progressTraitment)
			: base(daemon.SqlPool, sqlConnection, logs, daemon.CacheStore, daemon.Config.NoReplicateur, progressTraitment)
		{
			Daemon = daemon;
			IOLicence = daemon.Licence;
		}

		/// <summary>Le service est isolé (réglage IsolatedMode).</summary>
		public override bool IsolatedMode
		{
			get { return Daemon.IsIsolated; }
		}

		/// <summary>Le service est en mode école (réglage ModeEcoleCaisse).</summary>
		public override bool ModeEcoleCaisse
		{
			get { return Daemon.ModeEcoleCaisse; }
		}

		public override void Dispose()
		{
			// The base Dispose is not called: the connection must come from Daemon.SqlPool, which
			// gets it back instead of it being closed.
			Daemon.SqlPool.Delock(SqlConnection);
		}
	}
}
