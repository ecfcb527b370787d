using System;
using System.IO;
using RepGestionBase;
using TemplateObjet;

namespace logger
{
	/// <summary>
	/// Journal des événements NF525 d'un journal (ULog.NF525) : chaque événement est écrit au journal de l'opération et
	/// ajouté au fichier nf525.log du même dossier, une ligne par événement, que l'on relit pour un contrôle :
	/// date et heure, code de l'événement, libellé, opération, détail, séparés par des tabulations.
	/// </summary>
	public class ULogNF525
	{
		/// <summary>
		/// The audit append takes this lock and then releases it before the write to the operation
		/// log, so the two locks are never held together.
		/// </summary>
		private static readonly object _Verrou = new object();
		private readonly ULog _Log;

		internal ULogNF525(ULog log)
		{
			_Log = log;
		}

		/// <summary>Le fichier du journal des événements.</summary>
		public string FilePath
		{
			// GetFullPath comes first so that a bare file name still yields a folder; every ULog
			// in the same folder shares one nf525.log.
			get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_Log.FilePath)), "nf525.log"); }
		}

		/// <summary>
		/// Événement 140 : importation de données (une vente reçue d'un site) ; tag désigne ce qui est importé.
		/// </summary>
		public void Audit140_ImportationDonnees(string tag)
		{
			Audit(140, "Importation de données", tag);
		}

		/// <summary>
		/// Utilisation d'une fonction de l'éditeur : l'événement de la fonction (son code, sa description), detail
		/// désigne le document (« Numéro : … »).
		/// </summary>
		public void AuditFonctionEditeur(FonctionEditeurAuditNF525 fonction, string detail)
		{
			Audit((int)fonction, EnumDescription.ReturnDescription(fonction), detail);
		}

		private void Audit(int code, string libelle, string detail)
		{
			// Fields are separated by tabs, and only the detail is cleaned; the label and the
			// operation are written as they are.
			string ligne = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), code.ToString(), libelle, _Log.Operation, Nettoie(detail));
			lock (_Verrou)
				File.AppendAllText(FilePath, ligne + Environment.NewLine);
			// The operation log receives the detail without cleaning.
			_Log.Write("NF525", string.Format("{0} {1} : {2}", code, libelle, detail));
		}

		/// <summary>
		/// Le détail sur une seule ligne, sans tabulation.
		/// </summary>
		private static string Nettoie(string texte)
		{
			// A null detail becomes an empty field; a line break left in it would split one event
			// over several lines of the file.
			return (texte ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
		}
	}
}
