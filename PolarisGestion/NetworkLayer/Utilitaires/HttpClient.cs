using System;
using System.Net;
using System.Text;

namespace NetworkLayer.Utilitaires
{
	/// <summary>
	/// Client HTTP du produit : un WebClient (OpenRead, DownloadString…) qui s'identifie en Basic auprès d'un hôte
	/// donné et dont on choisit s'il suit les redirections.
	/// </summary>
	public class HttpClient : WebClient
	{
		private string _HoteIdentifie;
		private string _EnteteIdentification;
		private CredentialCache _Identifiants;

		/// <summary>Les requêtes suivent d'elles-mêmes les redirections (vrai par défaut).</summary>
		public bool AllowAutoRedirect = true;

		/// <summary>Adresse de la dernière requête préparée par ce client (pour les messages d'erreur).</summary>
		internal Uri DerniereAdresse { get; private set; }

		public HttpClient()
		{
			// Strings that WebClient sends or reads use UTF-8 without a byte order mark.
			Encoding = new UTF8Encoding(false);
		}

		/// <summary>
		/// Identifiant et mot de passe envoyés en Basic aux requêtes faites à cet hôte, dès la première requête
		/// (et sur un défi 401 après une redirection vers le même hôte). Un utilisateur vide retire l'identification.
		/// </summary>
		public void SetCredentials(string host, string user, string pwd)
		{
			// An empty host or user clears all three fields together, so no Authorization header
			// is sent afterwards.
			if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(user))
			{
				_HoteIdentifie = null;
				_EnteteIdentification = null;
				_Identifiants = null;
				return;
			}
			NetworkCredential identifiant = new NetworkCredential(user, pwd ?? "");
			_HoteIdentifie = host;
			// The header is built up front so the first request is already authenticated without
			// waiting for a 401. User a with password b gives "Basic YTpi".
			_EnteteIdentification = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (pwd ?? "")));
			_Identifiants = new CredentialCache();
			// Registered for both schemes so the credential also answers a 401 after a redirect
			// between http and https on the same host.
			_Identifiants.Add(new Uri("http://" + host + "/"), "Basic", identifiant);
			_Identifiants.Add(new Uri("https://" + host + "/"), "Basic", identifiant);
		}

		/// <summary>
		/// Requête vers cette adresse, préparée comme celles du client (identification, redirections) ; l'appelant
		/// choisit la méthode et lit la réponse.
		/// </summary>
		public WebRequest GetWebRequest(string url)
		{
			return GetWebRequest(new Uri(url));
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			// Recorded as soon as the request is prepared, so it names this address even if the
			// request fails later.
			DerniereAdresse = address;
			HttpWebRequest httpRequest = request as HttpWebRequest;
			if (httpRequest != null)
				httpRequest.AllowAutoRedirect = AllowAutoRedirect;
			// Compares the host case-insensitively and ignores the port, so any port on that host
			// gets the credentials.
			if (_HoteIdentifie != null && string.Equals(address.Host, _HoteIdentifie, StringComparison.OrdinalIgnoreCase))
			{
				request.Headers[HttpRequestHeader.Authorization] = _EnteteIdentification;
				request.Credentials = _Identifiants;
			}
			return request;
		}

		/// <summary>
		/// L'adresse à laquelle mènent les redirections de l'adresse donnée (elle-même sans redirection).
		/// </summary>
		public string TestsRedirections(string url)
		{
			// A plain WebRequest, not one from this client: none of its credentials, cookies or
			// redirect setting apply.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "HEAD";
			// HEAD fetches headers only; redirects are always followed here, whatever
			// AllowAutoRedirect says.
			request.AllowAutoRedirect = true;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return response.ResponseUri.ToString();
			}
			catch (WebException e) when (e.Response != null)
			{
				// An error status still carries a response, and its ResponseUri is where the
				// redirects ended. A failure with no response propagates.
				return e.Response.ResponseUri.ToString();
			}
		}
	}
}
