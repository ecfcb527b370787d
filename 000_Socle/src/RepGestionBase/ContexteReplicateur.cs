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

		public ContexteReplicateur(ReplicationDaemon daemon, IDbConnection sqlConnection, ULog logs, ProgressTraitment progressTraitment)
			: base(daemon.SqlPool, sqlConnection, logs, daemon.CacheStore, daemon.Config.NoReplicateur, progressTraitment)
		{
			Daemon = daemon;
			IOLicence = daemon.Licence;
		}

		public override void Dispose()
		{
			Daemon.SqlPool.Delock(SqlConnection);
		}
	}
}
