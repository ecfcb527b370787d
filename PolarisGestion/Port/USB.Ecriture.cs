using System.IO;
using LoadResources;

namespace Port
{
	/// <summary>
	/// L'écriture sur le port USB : dans le fichier de l'appareil choisi (TOptionUSB.DiversUSB).
	/// </summary>
	public partial class USB : IPort
	{
		private readonly TOptionUSB _OptionUSB;

		public USB(TOptionUSB OptionUSB)
		{
			_OptionUSB = OptionUSB;
		}

		/// <summary>
		/// Ajoute les octets au fichier de l'appareil choisi ; IOException si aucun appareil n'est choisi ou
		/// s'il n'est pas branché.
		/// </summary>
		public void Write(byte[] donnees)
		{
			// A null setting becomes empty, which CheminAppareil turns into null. The IOException
			// below is then raised instead of a NullReferenceException.
			string nom = _OptionUSB.DiversUSB ?? "";
			// SaisieParamUSB stores the prefix with the name, so it is removed before the name is
			// looked up in the folder.
			if (nom.StartsWith(PrefixeNextGen))
				nom = nom.Substring(PrefixeNextGen.Length);
			string fichier = CheminAppareil(nom);
			// An absent file means the device is unplugged. Without this check, FileMode.Append
			// would create the file and the write would appear to succeed.
			if (fichier == null || !File.Exists(fichier))
				throw new IOException(LoadPack.StringFormat("Le périphérique USB {0} n'est pas branché", _OptionUSB.DiversUSB));
			// Append keeps the bytes already written, and ReadWrite sharing lets others open the
			// file meanwhile. The stream is closed after each call.
			using (FileStream flux = new FileStream(fichier, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				flux.Write(donnees, 0, donnees.Length);
		}
	}
}
