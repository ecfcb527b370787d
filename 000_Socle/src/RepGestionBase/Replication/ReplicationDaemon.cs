using System;
using System.Data;
using LoadResources;
using NetworkLayer.Comm;
using Npgsql;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Le service de réplication (SERVREP) : sa base Polaris et les services qui s'y accrochent.
	/// </summary>
	public class ReplicationDaemon : VNWDaemon
	{
		public readonly Pool SqlPool;
		public readonly UCacheStore CacheStore = new UCacheStore();
		public readonly UMessageHandler MessageHandler;

		public ReplicationDaemon(VNWConfig config)
			: base(config, "SERVREP")
		{
			SqlPool = new Pool(config.ConnectionString);
			MessageHandler = new UMessageHandler(this);
		}

		/// <summary>
		/// Contexte d'un traitement du service, sur une connexion du pool rendue à sa libération.
		/// </summary>
		public ContexteReplicateur CreateContext(ProgressTraitment traitment)
		{
			return new ContexteReplicateur(this, SqlPool.GetConnection(traitment), Log, traitment);
		}

		public override void Start()
		{
			Log.Info(LoadPack.Translate("Démarrage du service de réplication"));
			IDbConnection connection = SqlPool.GetConnection(new ProgressTraitment());
			try
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT current_database() || ' - ' || version()";
					Log.Info(string.Format(LoadPack.Translate("Connecté à la base {0}"), command.ExecuteScalar()));
				}
			}
			finally
			{
				SqlPool.Delock(connection);
			}
			MessageHandler.Start();
		}

		public override void Stop()
		{
			MessageHandler.Stop();
			NpgsqlConnection.ClearAllPools();
			Log.Info(LoadPack.Translate("Service de réplication arrêté"));
		}
	}
}
