// Remplaçants (stand-ins) des serveurs extérieurs au produit, lancés à la main :
//   StandIns.exe garvaren <port> <auth_id> <licence_id>   remplaçant d'une boutique web GARVAREN (voir GarvarenShop.cs)
// Tourne jusqu'à Ctrl+C.

using System;
using System.Threading;

namespace StandIns
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 4 || args[0] != "garvaren" || !int.TryParse(args[1], out port) || port < 0 || port > 65535)
			{
				Console.Error.WriteLine("usage : StandIns.exe garvaren <port> <auth_id> <licence_id>   (port 0 : un port libre)");
				return 2;
			}

			ManualResetEvent fin = new ManualResetEvent(false);
			using (GarvarenShop boutique = new GarvarenShop(port, args[2], args[3]))
			{
				Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
				{
					e.Cancel = true;
					fin.Set();
				};
				Console.WriteLine("Boutique GARVAREN (remplaçant) : {0} (le client ajoute « core/io/ »), Ctrl+C pour arrêter", boutique.Url);
				fin.WaitOne();
			}
			return 0;
		}
	}
}
