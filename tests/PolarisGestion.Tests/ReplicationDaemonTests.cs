/*
 * Checks the replication daemon with the test settings. A start and stop must log the connection
 * and the shutdown to logs/SERVREP.log under the zone path, and unreadable settings XML must be
 * refused.
 */
using System.IO;
using NetworkLayer.Comm;
using RepGestionBase.Replication;
using Xunit;

namespace PolarisGestion.Tests
{
	[Collection("Serveur")]
	public class ReplicationDaemonTests
	{
		[Fact]
		public void DemarreSurLaBaseEtJournaliseDansLaZone()
		{
			VNWConfig config = Base.Config();
			ReplicationDaemon daemon = new ReplicationDaemon(config);
			daemon.Start();
			daemon.Stop();

			string journal = File.ReadAllText(Path.Combine(config.ZonePath, "logs", "SERVREP.log"));
			Assert.Contains("Connecté à la base polaris", journal);
			Assert.Contains("Service de réplication arrêté", journal);
		}

		[Fact]
		public void RefuseUnDocumentDeReglagesIllisible()
		{
			// Truncated XML gives null, and a wrong root element makes the WithError variant
			// throw.
			Assert.Null(VNWConfig.LoadFromXML("<VNWConfig><ZonePath>"));
			Assert.ThrowsAny<System.Exception>(() => VNWConfig.LoadFromXMLWithError("<Autre/>"));
		}
	}
}
