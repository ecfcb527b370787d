// Remplaçants (stand-ins) des serveurs extérieurs au produit, lancés à la main :
//   StandIns.exe garvaren <port> <auth_id> <licence_id> [<dossier>]   remplaçant d'une boutique web GARVAREN (voir
//   GarvarenShop.cs) ; chaque fichier SOAPMsg (*.xml) déposé dans le dossier est mis en file pour « pop ».
// Tourne jusqu'à Ctrl+C.

using System;
using System.IO;
using System.Threading;

namespace StandIns
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if ((args.Length != 4 && args.Length != 5) || args[0] != "garvaren" || !int.TryParse(args[1], out port) || port < 0 || port > 65535)
			{
				Console.Error.WriteLine("usage : StandIns.exe garvaren <port> <auth_id> <licence_id> [<dossier>]   (port 0 : un port libre)");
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
				while (!fin.WaitOne(1000))
					if (args.Length == 5)
						foreach (string fichier in Directory.GetFiles(args[4], "*.xml"))
						{
							boutique.QueuePop(File.ReadAllText(fichier));
							File.Delete(fichier);
							Console.WriteLine("[GARVAREN] {0} mis en file pour pop", Path.GetFileName(fichier));
						}
			}
			return 0;
		}
	}
}
