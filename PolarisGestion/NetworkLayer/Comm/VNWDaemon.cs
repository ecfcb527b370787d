using logger;

namespace NetworkLayer.Comm
{
	/// <summary>
	/// Service qui tourne seul jusqu'à son arrêt : ses réglages et ses journaux.
	/// </summary>
	public abstract class VNWDaemon
	{
		public readonly VNWConfig Config;
		public readonly ULogStore Logs;
		protected readonly ULog Log;

		protected VNWDaemon(VNWConfig config, string name)
		{
			Config = config;
			// Logs go under ZonePath\logs; an empty ZonePath gives a relative "logs" folder.
			Logs = new ULogStore(System.IO.Path.Combine(config.ZonePath, "logs"));
			Log = Logs.CreateLogOperation(name);
		}

		public abstract void Start();

		public abstract void Stop();
	}
}
