using System.IO;

namespace Port.OpenPort
{
	/// <summary>
	/// État des ports de l'appareil.
	/// </summary>
	public static class xPort
	{
		public enum PortStatus
		{
			available,
			notavailable,
		}

		/// <summary>
		/// available si l'appareil de chemin « \\.\nom » est branché : le fichier nom existe dans USB.Dossier.
		/// </summary>
		public static PortStatus IsPortAvailable(string chemin)
		{
			string nom = chemin ?? "";
			// The \\.\ prefix is stripped, so "\\.\lp0" and "lp0" name the same port; null is
			// treated as empty.
			if (nom.StartsWith(@"\\.\"))
				nom = nom.Substring(4);
			string fichier = USB.CheminAppareil(nom);
			// A null path counts as not available.
			return fichier != null && File.Exists(fichier) ? PortStatus.available : PortStatus.notavailable;
		}
	}
}
