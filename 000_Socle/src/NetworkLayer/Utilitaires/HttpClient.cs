using System.Net;

namespace NetworkLayer.Utilitaires
{
	/// <summary>
	/// Client HTTP du produit.
	/// </summary>
	public class HttpClient
	{
		/// <summary>
		/// L'adresse à laquelle mènent les redirections de l'adresse donnée (elle-même sans redirection).
		/// </summary>
		public string TestsRedirections(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "HEAD";
			request.AllowAutoRedirect = true;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return response.ResponseUri.ToString();
			}
			catch (WebException e) when (e.Response != null)
			{
				return e.Response.ResponseUri.ToString();
			}
		}
	}
}
