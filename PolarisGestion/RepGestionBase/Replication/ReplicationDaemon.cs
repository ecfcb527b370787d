using System;
using System.Data;
using LoadResources;
using NetworkLayer.Comm;
using Npgsql;
using PlugIns;
using RepCommon.Utilitaires;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using sydaZo.IPSIO;
using sydaZo.TransportIntegration.WebserviceColissimo;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Le service de réplication (SERVREP) : sa base Polaris et les services qui s'y accrochent
	/// (distribution des messages, réplication des sites GARVAREN).
	/// </summary>
	public class ReplicationDaemon : VNWDaemon
	{
		public readonly Pool SqlPool;
		public readonly UCacheStore CacheStore = new UCacheStore();
		public readonly UMessageHandler MessageHandler;
		/// <summary>
		/// Replaced at each Start, so a restart after Stop does not begin already cancelled.
		/// </summary>
		private ProgressTraitment _GeneralTraitment = new ProgressTraitment();
		/// <summary>La réplication vers les sites GARVAREN, démarrée avec le service.</summary>
		public garvarenPushToServer Garvaren { get; private set; }
		/// <summary>La licence, demandée au serveur de licences au démarrage.</summary>
		public global::IOLicence.Licence Licence { get; private set; }
		/// <summary>Les tâches planifiées (cron_tache) et les travaux en file (rep_queued_work).</summary>
		public readonly CronTabHandler CronTab;
		public readonly RepWorkQueue WorkQueue;
		/// <summary>Les paramètres que déclarent les plug-ins, avec leurs valeurs par défaut : celles des paramètres
		/// utilisateur qui ne sont pas enregistrés (ParamsUtilisateur).</summary>
		public readonly ParamsSet Params = new ParamsSet();

		public ReplicationDaemon(VNWConfig config)
			: base(config, "SERVREP")
		{
			SqlPool = new Pool(config.ConnectionString);
			MessageHandler = new UMessageHandler(this);
			// Built from the settings here; Start replaces it with the licence asked of the
			// licence server.
			Licence = new global::IOLicence.Licence(config);
			CronTab = new CronTabHandler(this);
			WorkQueue = new RepWorkQueue(this);
			ColissimoService.ServiceUrl = config.ColissimoServer;
		}

		public bool IsTLR { get { return Config.TLR; } }

		public bool IsIsolated { get { return Config.IsolatedMode; } }

		public bool ModeEcoleCaisse { get { return Config.ModeEcoleCaisse; } }

		/// <summary>
		/// L'environnement du service (nom public, port, licence) : celui de ses réglages.
		/// </summary>
		public VNWConfig Environment
		{
			get { return Config; }
		}

		/// <summary>
		/// Contexte d'un traitement du service, sur une connexion du pool rendue à sa libération.
		/// </summary>
		public ContexteReplicateur CreateContext(ProgressTraitment traitment)
		{
			return new ContexteReplicateur(this, SqlPool.GetConnection(traitment), Log, traitment);
		}

		/// <summary>
		/// Contexte d'un traitement fait au nom d'un profil.
		/// </summary>
		public ContexteReplicateur CreateContext(ProgressTraitment traitment, string noProfil)
		{
			ContexteReplicateur ctx = CreateContext(traitment);
			ctx.NoProfil = noProfil;
			return ctx;
		}

		public RepEnvironment CreateEnvironment()
		{
			return new RepEnvironment(CacheStore);
		}

		/// <summary>
		/// Le traitement général du service, annulé à son arrêt.
		/// </summary>
		public ProgressTraitment GetGeneralTraitment()
		{
			return _GeneralTraitment;
		}

		/// <summary>
		/// Avis aux sessions connectées au service sur le canal ; aucune session ne se connecte à ce service,
		/// l'avis est écrit au journal.
		/// </summary>
		public void Notify(ProgressTraitment traitment, string canal, string message, SessionType sessions)
		{
			Log.Info(string.Format("[{0}] {1}", canal, message));
		}

		public void Notify(ProgressTraitment traitment, string canal, string message)
		{
			Notify(traitment, canal, message, SessionType.All);
		}

		public override void Start()
		{
			Log.Info(LoadPack.Translate("Démarrage du service de réplication"));
			_GeneralTraitment = new ProgressTraitment();
			// A failing connection here stops Start before any service has started. The connection
			// goes back to the pool in the finally.
			IDbConnection connection = SqlPool.GetConnection(_GeneralTraitment);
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
			Licence = global::IOLicence.Licence.Demande(Config, Log);
			new PluginHost(this).Start(Log);
			MessageHandler.Start();
			CronTab.Start();
			WorkQueue.Start();
			// Garvaren is set only here, and Stop uses it.
			Garvaren = new garvarenPushToServer(this, _GeneralTraitment);
			// The subscription comes before Garvaren.Start so no table change is missed once it
			// runs. Stop removes it first.
			CacheStore.Changed += Garvaren.Invalidate;
			Garvaren.Start();
		}

		public override void Stop()
		{
			// Cancelled first so running treatments see the cancellation while the services below
			// stop.
			_GeneralTraitment.Cancel();
			CacheStore.Changed -= Garvaren.Invalidate;
			Garvaren.Stop();
			MessageHandler.Stop();
			CronTab.Stop();
			WorkQueue.Stop();
			// Runs last, after every service that takes connections has stopped, so the pooled
			// connections are closed.
			NpgsqlConnection.ClearAllPools();
			Log.Info(LoadPack.Translate("Service de réplication arrêté"));
		}
	}
}
