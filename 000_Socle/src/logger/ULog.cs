using System;
using System.IO;

namespace logger
{
	/// <summary>
	/// Journal d'une opération : chaque ligne va à la console et au fichier du journal.
	/// </summary>
	public class ULog
	{
		private static readonly object _Verrou = new object();
		public readonly string Operation;
		public readonly string FilePath;

		public ULog(string operation, string filePath)
		{
			Operation = operation;
			FilePath = filePath;
		}

		private void Write(string niveau, string message)
		{
			string ligne = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", DateTime.Now, Operation, niveau, message);
			lock (_Verrou)
			{
				Console.WriteLine(ligne);
				File.AppendAllText(FilePath, ligne + Environment.NewLine);
			}
		}

		public void Info(string message)
		{
			Write("INFO", message);
		}

		/// <summary>
		/// Ouvre une étape du journal : son libellé est écrit tout de suite.
		/// </summary>
		public LogProcess Do(string format, params object[] args)
		{
			Write("ETAPE", string.Format(format, args));
			return new LogProcess(null);
		}

		/// <summary>
		/// Ouvre une étape dont la fin est aussi écrite, avec sa durée.
		/// </summary>
		public LogProcess DoAndLog(string format, params object[] args)
		{
			string libelle = string.Format(format, args);
			Write("ETAPE", libelle);
			return new LogProcess(duree => Write("FIN", libelle + " (" + duree + ")"));
		}

		public void Debug(string format, params object[] args)
		{
			Write("DEBUG", string.Format(format, args));
		}

		/// <summary>
		/// Étape en cours dans une étape ouverte.
		/// </summary>
		public void DoStep(string format, params object[] args)
		{
			Write("ETAPE", string.Format(format, args));
		}

		/// <summary>
		/// Modification faite par le traitement.
		/// </summary>
		public void DoChange(string format, params object[] args)
		{
			Write("MODIF", string.Format(format, args));
		}

		public void Warning(string format, params object[] args)
		{
			Write("ATTENTION", string.Format(format, args));
		}

		public void Warning(Exception e)
		{
			Write("ATTENTION", e.Message);
		}

		public void Error(string format, params object[] args)
		{
			Write("ERREUR", string.Format(format, args));
		}

		public void Error(Exception e)
		{
			Write("ERREUR", e.ToString());
		}
	}
}
