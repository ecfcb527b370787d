using System;
using System.IO;
using Mono.Unix;
using Mono.Unix.Native;
using NetworkLayer.Comm;
using RepGestionBase.Replication;

namespace PolarisServeur
{
	/// <summary>
	/// Le serveur de réplication (SERVREP) : PolarisServeur.exe &lt;réglages.xml&gt;, jusqu'à Ctrl+C ou SIGTERM.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage : PolarisServeur.exe <réglages.xml>");
				return 2;
			}
			VNWConfig config = VNWConfig.LoadFromXMLWithError(File.ReadAllText(args[0]));
			// un dossier de zone relatif l'est au fichier de réglages
			config.ZonePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), config.ZonePath);

			ReplicationDaemon daemon = new ReplicationDaemon(config);
			UnixSignal[] arret = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };

			daemon.Start();
			UnixSignal.WaitAny(arret);
			daemon.Stop();
			return 0;
		}
	}
}
