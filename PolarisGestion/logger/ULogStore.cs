using System.IO;

namespace logger
{
	/// <summary>
	/// Journaux d'un service : un fichier par opération dans le dossier des journaux.
	/// </summary>
	public class ULogStore
	{
		private readonly string _Dossier;

		public ULogStore(string dossier)
		{
			_Dossier = dossier;
			// Creates the folder when it is absent and leaves an existing one as it is.
			Directory.CreateDirectory(dossier);
		}

		public ULog CreateLogOperation(string operation)
		{
			// The same operation name always gives the same file, and lines are appended to it.
			return new ULog(operation, Path.Combine(_Dossier, operation + ".log"));
		}
	}
}
