using System.Text;

namespace IOLicence
{
	public static class Md5Hash
	{
		/// <summary>
		/// L'empreinte en hexadécimal, en majuscules si majuscules.
		/// </summary>
		public static string FormatHash(byte[] hash, bool majuscules)
		{
			// Two hex digits per byte, e.g. 0x0A gives 0A or 0a.
			StringBuilder texte = new StringBuilder(hash.Length * 2);
			foreach (byte octet in hash)
				texte.Append(octet.ToString(majuscules ? "X2" : "x2"));
			return texte.ToString();
		}
	}
}
