using System;
using System.IO;
using System.Text;
using NetworkLayer.Utilitaires;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Réponse du web service PrestaShop qui n'est pas le XML attendu : le message reprend l'adresse appelée et
	/// le début du corps reçu.
	/// </summary>
	public class PrestaShopReponseNonAttendue : Exception
	{
		/// <summary>
		/// In bytes, not characters: a multibyte UTF-8 character cut at the end decodes as a
		/// replacement character.
		/// </summary>
		private const int LongueurExtrait = 2000;

		public PrestaShopReponseNonAttendue(string message, HttpClient client, Stream corps)
			: base(Complete(message, client, corps))
		{
		}

		private static string Complete(string message, HttpClient client, Stream corps)
		{
			StringBuilder texte = new StringBuilder(message);
			if (client != null && client.DerniereAdresse != null)
				texte.AppendFormat(" (adresse : {0})", client.DerniereAdresse);
			string extrait = Extrait(corps);
			if (extrait != null)
				texte.AppendFormat(" ; début de la réponse : {0}", extrait);
			return texte.ToString();
		}

		/// <summary>
		/// Les premiers caractères du corps, relu depuis son début ; null s'il ne peut être relu.
		/// </summary>
		private static string Extrait(Stream corps)
		{
			// A stream that cannot seek cannot be rewound past what the XmlReader already
			// consumed, so no extract is given.
			if (corps == null || !corps.CanSeek || !corps.CanRead)
				return null;
			try
			{
				// The XmlReader has moved past the start; rewinding shows the body from its first
				// byte.
				corps.Seek(0, SeekOrigin.Begin);
				byte[] octets = new byte[LongueurExtrait];
				int lus = 0, n;
				// Read may return fewer bytes than asked, so the loop runs until 2000 bytes or the
				// end of the stream.
				while (lus < octets.Length && (n = corps.Read(octets, lus, octets.Length - lus)) > 0)
					lus += n;
				return Encoding.UTF8.GetString(octets, 0, lus);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
