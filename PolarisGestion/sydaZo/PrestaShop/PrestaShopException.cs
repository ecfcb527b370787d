using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Échec d'un appel au web service PrestaShop : le message donne le code HTTP et les erreurs que PrestaShop
	/// renvoie dans sa réponse (&lt;prestashop&gt;&lt;errors&gt;&lt;error&gt;&lt;message&gt;…).
	/// </summary>
	public class PrestaShopException : Exception
	{
		/// <summary>Code HTTP de la réponse (0 sans réponse : serveur injoignable, délai dépassé…).</summary>
		internal readonly HttpStatusCode StatusCode;

		/// <summary>
		/// The response body is read and closed before the base constructor runs, because the
		/// message has to be complete when it is passed there.
		/// </summary>
		public PrestaShopException(WebException e)
			: this(e, LitReponse(e))
		{
		}

		private PrestaShopException(WebException e, Tuple<HttpStatusCode, string> reponse)
			: base(reponse.Item2, e)
		{
			StatusCode = reponse.Item1;
		}

		/// <summary>
		/// Le code HTTP et le message de l'échec, avec les erreurs lues dans le corps de la réponse.
		/// </summary>
		private static Tuple<HttpStatusCode, string> LitReponse(WebException e)
		{
			// Without an HTTP response (timeout, refused connection, name not resolved) there is
			// no body to read.
			HttpWebResponse reponse = e.Response as HttpWebResponse;
			if (reponse == null)
				return Tuple.Create((HttpStatusCode)0, string.Format("Le web service PrestaShop n'a pas répondu : {0}", e.Message));

			List<string> erreurs = new List<string>();
			try
			{
				using (Stream corps = reponse.GetResponseStream())
				{
					XmlDocument document = new XmlDocument();
					// No resolver, so a DTD or external entity in the error body is never fetched.
					document.XmlResolver = null;
					document.Load(corps);
					// Every message element anywhere in the body is taken, blank ones skipped;
					// they are joined with " ; ".
					foreach (XmlNode message in document.GetElementsByTagName("message"))
						if (message.InnerText.Trim() != "")
							erreurs.Add(message.InnerText.Trim());
				}
			}
			catch (Exception)
			{
				// Corps absent ou qui n'est pas le XML d'erreurs de PrestaShop : le code HTTP suffit.
			}
			finally
			{
				// Closed whether the body parsed or not.
				reponse.Close();
			}
			string texte = string.Format("Le web service PrestaShop a répondu {0} ({1}) à {2}", (int)reponse.StatusCode, reponse.StatusDescription, reponse.ResponseUri);
			if (erreurs.Count > 0)
				texte += " : " + string.Join(" ; ", erreurs);
			return Tuple.Create(reponse.StatusCode, texte);
		}
	}
}
