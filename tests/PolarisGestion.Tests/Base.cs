using System;
using System.IO;
using NetworkLayer.Comm;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// La base de test que démarre tests/run (POLARIS_CONNECTION) et un dossier de zone jetable.
	/// </summary>
	public static class Base
	{
		public static VNWConfig Config()
		{
			string connexion = Environment.GetEnvironmentVariable("POLARIS_CONNECTION");
			if (string.IsNullOrEmpty(connexion))
				throw new InvalidOperationException("POLARIS_CONNECTION n'est pas défini : lancer les tests par bash tests/run");
			string zone = Path.Combine(Path.GetTempPath(), "polaris-zone-" + Guid.NewGuid().ToString("N"));
			return new VNWConfig { ConnectionString = connexion, ZonePath = zone };
		}
	}
}
