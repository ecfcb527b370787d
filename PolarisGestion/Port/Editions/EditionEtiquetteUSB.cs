using System.Text;
using Port.Params;
using RepGestionBase;

namespace Port.Editions
{
	/// <summary>
	/// Éditeur des imprimantes d'étiquettes Eltron (EPL2) sur USB : une étiquette avec son titre et, pour une carte
	/// interne, son code en code-barres ; l'essai imprime une étiquette de test.
	/// </summary>
	public class EditionEtiquetteUSB : IEditPort
	{
		public IPort Port { get; set; }

		public void Print(ContexteMetier ctx, object[] args)
		{
			// With no argument, a test label with a placeholder code. A string first argument is
			// an internal card code; any other type prints its type name and no barcode.
			string code = args.Length > 0 ? args[0] as string : "0000000000000";
			string titre = args.Length == 0 ? LoadResources.LoadPack.Translate("Essai d'impression")
				: code != null ? LoadResources.LoadPack.Translate("Carte interne") : args[0].GetType().Name;
			// N clears the image buffer, q406 sets the label width in dots, and P1 prints one
			// copy.
			StringBuilder epl = new StringBuilder("\nN\nq406\n");
			// Quotes are escaped so the text stays inside the EPL2 quoted field.
			epl.AppendFormat("A20,20,0,3,1,1,N,\"{0}\"\n", titre.Replace("\"", "\\\""));
			if (code != null)
				epl.AppendFormat("B20,60,0,1,2,4,80,B,\"{0}\"\n", code.Replace("\"", "\\\""));
			epl.Append("P1\n");
			Port.Write(Encoding.GetEncoding(858).GetBytes(epl.ToString()));
		}
	}
}
