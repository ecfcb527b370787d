// Remplaçant (stand-in) du serveur de licences de l'éditeur, auquel le service demande sa licence au démarrage
// (IOLicence.Licence.Demande, PolarisGestion/IOLicence/Licence.cs). Il refuse toute demande (403) : la licence
// n'accorde alors ni option, ni spécifique, ni droit. Il écoute sur 127.0.0.1 seulement.

using System;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
	public class LicenceServer : IDisposable
	{
		private readonly HttpListener _Ecouteur = new HttpListener();
		private int _Demandes;

		/// <summary>
		/// Démarre le serveur sur http://127.0.0.1:{port}/ (port 0 : un port libre).
		/// </summary>
		public LicenceServer(int port)
		{
			if (port == 0)
				port = GarvarenShop.PortLibre();
			Port = port;
			_Ecouteur.Prefixes.Add(Url);
			_Ecouteur.Start();
			_Ecouteur.BeginGetContext(_Repondre, null);
		}

		public int Port { get; private set; }

		/// <summary>L'adresse à mettre dans les réglages du service (LicenceServer).</summary>
		public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

		/// <summary>Le nombre de demandes reçues (toutes refusées).</summary>
		public int Demandes { get { return _Demandes; } }

		private void _Repondre(IAsyncResult resultat)
		{
			HttpListenerContext contexte;
			try
			{
				contexte = _Ecouteur.EndGetContext(resultat);
				_Ecouteur.BeginGetContext(_Repondre, null);
			}
			catch (Exception)
			{
				return;
			}
			Interlocked.Increment(ref _Demandes);
			Console.WriteLine("[licence] demande refusée : {0}", contexte.Request.Url.Query);
			byte[] texte = Encoding.UTF8.GetBytes("Licence refusée");
			contexte.Response.StatusCode = 403;
			contexte.Response.OutputStream.Write(texte, 0, texte.Length);
			contexte.Response.Close();
		}

		public void Dispose()
		{
			_Ecouteur.Close();
		}
	}
}
