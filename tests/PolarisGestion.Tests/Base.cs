using System;
using System.IO;
using NetworkLayer.Comm;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// La base de test que démarre tests/run (POLARIS_CONNECTION) et un dossier de zone jetable.
	/// </summary>
	public static class Base
	{
		/// <summary>
		/// Le serveur de licences des tests : le remplaçant, qui refuse toute demande.
		/// </summary>
		public static readonly StandIns.LicenceServer Licences = new StandIns.LicenceServer(0);

		/// <summary>
		/// Le web service d'étiquettes Colissimo des tests (remplaçant), pour le contrat 123456 / secret.
		/// </summary>
		public static readonly StandIns.ColissimoLabelService Colissimo = new StandIns.ColissimoLabelService(0, "123456", "secret");

		public static VNWConfig Config()
		{
			string connexion = Environment.GetEnvironmentVariable("POLARIS_CONNECTION");
			if (string.IsNullOrEmpty(connexion))
				throw new InvalidOperationException("POLARIS_CONNECTION n'est pas défini : lancer les tests par bash tests/run");
			string zone = Path.Combine(Path.GetTempPath(), "polaris-zone-" + Guid.NewGuid().ToString("N"));
			// Each call makes a new zone folder name from a fresh Guid, so two configs never share
			// a zone. The SMTP port is 25 when POLARIS_SMTP_PORT is unset, and int.Parse throws if
			// it is not a number.
			return new VNWConfig { ConnectionString = connexion, ZonePath = zone, SmtpPort = int.Parse(Environment.GetEnvironmentVariable("POLARIS_SMTP_PORT") ?? "25"), LicenceServer = Licences.Url, ColissimoServer = Colissimo.Url };
		}

		private static ReplicationDaemon _Daemon;

		/// <summary>
		/// Le service de réplication des tests, sur la base de test.
		/// </summary>
		public static ReplicationDaemon Daemon
		{
			get
			{
				// Tests run in parallel, and this lock ensures only one daemon is built, from a
				// single Config().
				lock (typeof(Base))
					return _Daemon ?? (_Daemon = new ReplicationDaemon(Config()));
			}
		}

		private static bool _Demarre;

		/// <summary>
		/// Démarre une fois le service des tests (ses services, dont la distribution des messages).
		/// </summary>
		public static void DemarreServeur()
		{
			lock (typeof(Base))
			{
				// If Start throws, _Demarre stays false, so the next call tries again.
				if (!_Demarre)
					Daemon.Start();
				_Demarre = true;
			}
		}

		/// <summary>
		/// Attend que la condition soit vraie, au plus secondes secondes.
		/// </summary>
		public static bool Attend(Func<bool> condition, int secondes = 10)
		{
			// The condition is polled every 100 ms, at most secondes × 10 times (10 s gives 100
			// polls). It is checked once more at the end, so a condition that becomes true during
			// the last sleep still counts.
			for (int i = 0; i < secondes * 10 && !condition(); i++)
				System.Threading.Thread.Sleep(100);
			return condition();
		}

		/// <summary>
		/// Un contexte de traitement du service, comme le service les crée.
		/// </summary>
		public static ContexteReplicateur Contexte()
		{
			return Daemon.CreateContext(new ProgressTraitment());
		}
	}
}
