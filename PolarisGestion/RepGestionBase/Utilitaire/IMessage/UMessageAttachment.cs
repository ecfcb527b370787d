using System.IO;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// Pièce jointe d'un message : son nom, son contenu et, chez le serveur, son fichier dans la zone (xfers).
	/// </summary>
	public class UMessageAttachment
	{
		public string Name;
		public byte[] Data;
		public string DataFilename;

		/// <summary>
		/// Lit le fichier ; le supprime ensuite si deleteFile (fichier temporaire d'un rendu).
		/// </summary>
		public static UMessageAttachment CreateFromFile(string path, string name, string contentType, bool deleteFile)
		{
			// With no name, the file name of the path is used. The file is read in full before any
			// delete, so a failed read leaves it in place.
			UMessageAttachment attachment = new UMessageAttachment { Name = name ?? Path.GetFileName(path), Data = File.ReadAllBytes(path) };
			if (deleteFile)
				File.Delete(path);
			return attachment;
		}
	}

	public enum UMessageAttachmentZipMethod
	{
		None
	}
}
