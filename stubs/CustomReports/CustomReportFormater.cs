// Remplaçant du formateur multi-documents du moteur CustomReports : il reçoit les documents rendus (RenderInto),
// chacun marqué du filigrane quand il y en a un, et les imprime d'un seul travail, un document par page.
using System.Collections.Generic;
using System.Linq;

namespace CustomReports
{
	public class CustomReportFormater
	{
		public readonly bool Filigrane;
		public readonly string TexteFiligrane;
		private readonly List<CustomReportDocument> _Documents = new List<CustomReportDocument>();

		/// <summary>
		/// Un formateur vide ; avec filigrane, chaque document reçu porte en dernière ligne le texte du filigrane.
		/// </summary>
		public CustomReportFormater(bool filigrane, string texteFiligrane)
		{
			Filigrane = filigrane;
			TexteFiligrane = texteFiligrane;
		}

		/// <summary>
		/// Les documents reçus, dans l'ordre.
		/// </summary>
		public IReadOnlyList<CustomReportDocument> Documents
		{
			get { return _Documents.AsReadOnly(); }
		}

		internal void Ajouter(CustomReportDocument document)
		{
			_Documents.Add(Filigrane ? new CustomReportDocument(document.Nom, document.Lignes.Concat(new[] { TexteFiligrane ?? "" }), document.Format) : document);
		}

		/// <summary>
		/// Imprime les documents sur l'imprimante, d'un travail nommé d'après le premier ; rend le titre du travail,
		/// null quand il n'y a aucun document (rien n'est imprimé).
		/// </summary>
		public string Print(string imprimante)
		{
			if (_Documents.Count == 0)
				return null;
			return CustomReportDocument.Imprimer(imprimante, _Documents[0].Nom, _Documents.Select(d => d.LignesRendues).ToList());
		}
	}
}
