using System;
using System.IO;

namespace logger
{
	/// <summary>
	/// Journal d'une opération : chaque ligne va à la console et au fichier du journal.
	/// Un format sans argument est écrit tel quel.
	/// </summary>
	public class ULog
	{
		/// <summary>
		/// The lock is static, so lines written through any ULog, whatever its file, go out one at
		/// a time and never interleave.
		/// </summary>
		private static readonly object _Verrou = new object();
		public readonly string Operation;
		public readonly string FilePath;
		private readonly ULogNF525 _NF525;

		/// <summary>Mode de mise au point : les traitements écrivent alors leurs détails (réponses reçues, fichiers envoyés).</summary>
		public bool DebugMode { get; set; }

		/// <summary>Une erreur a été écrite dans ce journal.</summary>
		public bool HasErrors { get; private set; }

		/// <summary>Un avertissement a été écrit dans ce journal.</summary>
		public bool HasWarning { get; private set; }

		public ULog(string operation, string filePath)
		{
			Operation = operation;
			FilePath = filePath;
			_NF525 = new ULogNF525(this);
		}

		/// <summary>
		/// Le journal des événements NF525 (audit), dans le dossier de ce journal.
		/// </summary>
		public ULogNF525 NF525
		{
			get { return _NF525; }
		}

		internal void Write(string niveau, string message)
		{
			// Each line is the timestamp, the operation in brackets, the level, then the message,
			// such as "[Import] ETAPE: Lecture".
			string ligne = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", DateTime.Now, Operation, niveau, message);
			lock (_Verrou)
			{
				Console.WriteLine(ligne);
				File.AppendAllText(FilePath, ligne + Environment.NewLine);
			}
		}

		/// <summary>
		/// With no arguments the format is returned as it is, so a message holding braces such as
		/// "{x}" does not make string.Format throw.
		/// </summary>
		private static string Texte(string format, object[] args)
		{
			return args == null || args.Length == 0 ? format : string.Format(format, args);
		}

		public void Info(string message)
		{
			Write("INFO", message);
		}

		public void Info(string format, params object[] args)
		{
			Write("INFO", Texte(format, args));
		}

		/// <summary>
		/// Ouvre une étape du journal : son libellé est écrit tout de suite.
		/// </summary>
		public LogProcess Do(string format, params object[] args)
		{
			// This step is created without a callback, so its end is never written.
			Write("ETAPE", Texte(format, args));
			return new LogProcess(null);
		}

		/// <summary>
		/// Ouvre une étape dont la fin est aussi écrite, avec sa durée.
		/// </summary>
		public LogProcess DoAndLog(string format, params object[] args)
		{
			string libelle = Texte(format, args);
			Write("ETAPE", libelle);
			// The label is formatted once, so the end line repeats it exactly; duree arrives from
			// LogProcess as "N ms".
			return new LogProcess(duree => Write("FIN", libelle + " (" + duree + ")"));
		}

		public void Debug(string format, params object[] args)
		{
			Write("DEBUG", Texte(format, args));
		}

		/// <summary>
		/// Étape en cours dans une étape ouverte.
		/// </summary>
		public void DoStep(string format, params object[] args)
		{
			Write("ETAPE", Texte(format, args));
		}

		/// <summary>
		/// Modification faite par le traitement.
		/// </summary>
		public void DoChange(string format, params object[] args)
		{
			Write("MODIF", Texte(format, args));
		}

		public void Warning(string message)
		{
			// Each Warning and Error overload sets its flag before writing, so the flag is set
			// even if the file append throws.
			HasWarning = true;
			Write("ATTENTION", message);
		}

		public void Warning(string format, params object[] args)
		{
			HasWarning = true;
			Write("ATTENTION", Texte(format, args));
		}

		public void Warning(Exception e)
		{
			HasWarning = true;
			Write("ATTENTION", e.Message);
		}

		/// <summary>
		/// Avertissement sur une exception dont le traitement se remet : le texte, puis le message de l'exception.
		/// </summary>
		public void Warning(Exception e, string format, params object[] args)
		{
			HasWarning = true;
			Write("ATTENTION", Texte(format, args) + " : " + e.Message);
		}

		public void Error(string format, params object[] args)
		{
			HasErrors = true;
			Write("ERREUR", Texte(format, args));
		}

		public void Error(Exception e)
		{
			HasErrors = true;
			// Warning(Exception) writes only the message, but an error writes the full exception
			// text, including type and stack trace.
			Write("ERREUR", e.ToString());
		}

		/// <summary>
		/// Erreur sur une exception : le texte, puis l'exception entière.
		/// </summary>
		public void Error(Exception e, string format, params object[] args)
		{
			HasErrors = true;
			Write("ERREUR", Texte(format, args) + " : " + e);
		}
	}
}
