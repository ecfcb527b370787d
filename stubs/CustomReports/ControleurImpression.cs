// Remplaçant du moteur CustomReports, impression : sous Mono, PrintingServicesUnix.StartDoc range le titre du
// document dans une copie de sa structure DOCINFO, et CUPS reçoit le travail sous le titre « Untitled ». Ce
// contrôleur remet le nom du document (DocumentName) dans la structure, pour que le travail CUPS le porte.
using System.Collections;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;

namespace CustomReports
{
	internal class ControleurImpression : StandardPrintController
	{
		public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
		{
			base.OnStartPrint(document, e);
			Hashtable documents = typeof(PrintDocument).Assembly.GetType("System.Drawing.Printing.PrintingServicesUnix")
				?.GetField("doc_info", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as Hashtable;
			if (documents == null)
				return;
			lock (documents.SyncRoot)
				foreach (object info in documents.Values.Cast<object>().ToList())
				{
					FieldInfo titre = info.GetType().GetField("title");
					if (titre != null && titre.GetValue(info) == null)
						titre.SetValue(info, document.DocumentName);
				}
		}
	}
}
