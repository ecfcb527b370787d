using System;
using System.Net;

namespace NetworkLayer.Comm
{
	/// <summary>
	/// WebClient qui garde les cookies de session entre ses requêtes, avec un délai d'attente réglable.
	/// </summary>
	public class CookieAwareWebClient : WebClient
	{
		/// <summary>
		/// One container per client, so cookies set by a response go out again on later requests
		/// made through the same instance.
		/// </summary>
		private readonly CookieContainer _Cookies = new CookieContainer();

		/// <summary>Délai d'attente d'une requête, en millisecondes.</summary>
		public int TimeOut = 100000;

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			HttpWebRequest http = request as HttpWebRequest;
			if (http != null)
				http.CookieContainer = _Cookies;
			// Applied to every request created, HTTP or not; the default of 100000 ms is 100
			// seconds.
			request.Timeout = TimeOut;
			return request;
		}
	}
}
