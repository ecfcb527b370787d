// Remplaçants (stand-ins) des serveurs extérieurs au produit, lancés à la main :
//   StandIns.exe garvaren <port> <auth_id> <licence_id> [<dossier>]   remplaçant d'une boutique web GARVAREN (voir
//   GarvarenShop.cs) ; chaque fichier SOAPMsg (*.xml) déposé dans le dossier est mis en file pour « pop ».
//   StandIns.exe prestashop <port> <api_key> <version>                  remplaçant du service web XML d'une boutique
//   PrestaShop (voir PrestaShopShop.cs), vide au départ ; l'adresse affichée (…/api/) est celle à configurer.
//   StandIns.exe licence <port>                                         remplaçant du serveur de licences (voir
//   LicenceServer.cs) : refuse toute demande ; l'adresse affichée est celle des réglages (LicenceServer).
//   StandIns.exe colissimo <port> <contractNumber> <password>           remplaçant du web service d'étiquettes
//   Colissimo (voir ColissimoLabelService.cs) ; l'adresse affichée est celle des réglages (ColissimoServer).
// Port 0 : un port libre. Tourne jusqu'à Ctrl+C (SIGTERM arrête le processus).

using System;
using System.IO;
using System.Threading;

namespace StandIns
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string mode = args.Length > 0 ? args[0] : "";
			if (mode == "garvaren")
				return _Garvaren(args);
			if (mode == "prestashop")
				return _PrestaShop(args);
			if (mode == "licence")
				return _Licence(args);
			if (mode == "colissimo")
				return _Colissimo(args);
			_Usage();
			return 2;
		}

		private static void _Usage()
		{
			Console.Error.WriteLine("usage : StandIns.exe garvaren <port> <auth_id> <licence_id> [<dossier>]");
			Console.Error.WriteLine("        StandIns.exe prestashop <port> <api_key> <version>");
			Console.Error.WriteLine("        StandIns.exe licence <port>");
			Console.Error.WriteLine("        StandIns.exe colissimo <port> <contractNumber> <password>");
			Console.Error.WriteLine("        (port 0 : un port libre)");
		}

		private static bool _LirePort(string texte, out int port)
		{
			return int.TryParse(texte, out port) && port >= 0 && port <= 65535;
		}

		/// <summary>
		/// Attend Ctrl+C.
		/// </summary>
		private static ManualResetEvent _FinSurCtrlC()
		{
			ManualResetEvent fin = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				fin.Set();
			};
			return fin;
		}

		private static int _Garvaren(string[] args)
		{
			int port;
			if ((args.Length != 4 && args.Length != 5) || !_LirePort(args[1], out port))
			{
				_Usage();
				return 2;
			}

			ManualResetEvent fin = _FinSurCtrlC();
			using (GarvarenShop boutique = new GarvarenShop(port, args[2], args[3]))
			{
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

		private static int _PrestaShop(string[] args)
		{
			int port;
			Version version;
			if (args.Length != 4 || !_LirePort(args[1], out port) || args[2] == "" || !Version.TryParse(args[3], out version))
			{
				_Usage();
				return 2;
			}

			ManualResetEvent fin = _FinSurCtrlC();
			using (PrestaShopShop boutique = new PrestaShopShop(port, args[2], args[3]))
			{
				Console.WriteLine("Boutique PrestaShop (remplaçant) : {0} (clef {1}, PSWS-Version {2}), Ctrl+C pour arrêter", boutique.Url, args[2], boutique.Version);
				fin.WaitOne();
			}
			return 0;
		}

		private static int _Licence(string[] args)
		{
			int port;
			if (args.Length != 2 || !_LirePort(args[1], out port))
			{
				_Usage();
				return 2;
			}

			ManualResetEvent fin = _FinSurCtrlC();
			using (LicenceServer serveur = new LicenceServer(port))
			{
				Console.WriteLine("Serveur de licences (remplaçant, refuse tout) : {0}, Ctrl+C pour arrêter", serveur.Url);
				fin.WaitOne();
			}
			return 0;
		}

		private static int _Colissimo(string[] args)
		{
			int port;
			if (args.Length != 4 || !_LirePort(args[1], out port) || args[2] == "")
			{
				_Usage();
				return 2;
			}

			ManualResetEvent fin = _FinSurCtrlC();
			using (ColissimoLabelService service = new ColissimoLabelService(port, args[2], args[3]))
			{
				Console.WriteLine("Web service d'étiquettes Colissimo (remplaçant) : {0} (contrat {1}), Ctrl+C pour arrêter", service.Url, args[2]);
				fin.WaitOne();
			}
			return 0;
		}
	}
}
