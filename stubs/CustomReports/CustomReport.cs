// Remplaçant du moteur de rapports CustomReports : un rapport ne met pas en page un format enregistré, il rend un
// document dont les lignes sont le nom du rapport, les clés des documents demandés et ses options, que l'on imprime
// (CUPS sous Mono) ou que l'on écrit en PDF (PDFsharp) ; le format que le paramètre du rapport désigne (son
// identifiant, celui enregistré ou, à défaut, celui que déclare le plug-in) est écrit en dernière ligne.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace CustomReports
{
	public class CustomReport
	{
		public readonly string Nom;
		/// <summary>L'identifiant du format du rapport, lu dans le paramètre du même nom ; "" sans contexte ou sans
		/// format.</summary>
		private readonly string _Format;
		private CustomReportDocument _Construit;

		/// <summary>
		/// Le rapport du format enregistré sous ce nom dans les paramètres du produit (celui que déclare le plug-in tant
		/// qu'aucun n'est enregistré).
		/// </summary>
		public CustomReport(ContexteMetier contexte, string nom)
		{
			Nom = nom;
			_Format = contexte != null ? contexte.UserParams.GetString(nom) : "";
		}

		/// <summary>
		/// Le paramètre d'un emplacement de rapport : un texte, l'identifiant du format du rapport, qui vaut par défaut
		/// celui donné ("" : aucun).
		/// </summary>
		public static Param CreateParamsForReport(string cle, string libelle, string categorie, string idFormatDefaut)
		{
			return new Param(categorie, cle, libelle, ParamType.TEXT, idFormatDefaut, ParamLocation.InAdvancedConsole, "");
		}

		/// <summary>
		/// Rend le document des clés (numéros des documents, ou la requête qui les donne) avec ces options ; en mode
		/// école, il porte la ligne « BROUILLON ».
		/// </summary>
		public CustomReportDocument BuildAndRender(ContexteMetier contexte, object source, CustomReportOptions options, object format, bool modeEcole, string[] cles)
		{
			List<string> lignes = new List<string> { Nom };
			if (cles != null)
				foreach (string cle in cles)
					lignes.Add(cle ?? "");
			if (options != null)
				lignes.AddRange(options.Lignes());
			if (modeEcole)
				lignes.Add("BROUILLON");
			return new CustomReportDocument(Nom, lignes, _Format);
		}

		/// <summary>
		/// Rend le document comme BuildAndRender et l'écrit dans un nouveau fichier PDF, dont il rend le chemin : pages
		/// de la taille donnée en millimètres (A4 sans taille). Le sens de l'indicateur que passent les appelants
		/// (toujours true) n'est pas connu : il est sans effet ici.
		/// </summary>
		public string BuildAndRenderToPDF(ContexteMetier contexte, object source, CustomReportOptions options, XRect? taillePage, bool indicateur, bool modeEcole, string[] cles)
		{
			string chemin = Path.Combine(Path.GetTempPath(), Nom + "-" + Guid.NewGuid().ToString("N") + ".pdf");
			BuildAndRender(contexte, source, options, null, modeEcole, cles).EcrirePdf(chemin, taillePage);
			return chemin;
		}

		/// <summary>
		/// Construit le document, que RenderInto ajoute ensuite à un CustomReportFormater.
		/// </summary>
		public void Build(ContexteMetier contexte, object source, CustomReportOptions options, string[] cles)
		{
			_Construit = BuildAndRender(contexte, source, options, null, false, cles);
		}

		/// <summary>
		/// Ajoute le document construit par Build au formateur.
		/// </summary>
		public void RenderInto(ContexteMetier contexte, CustomReportFormater formater, object format)
		{
			if (_Construit == null)
				throw new InvalidOperationException("Le rapport " + Nom + " n'est pas construit (Build).");
			formater.Ajouter(_Construit);
		}
	}
}
