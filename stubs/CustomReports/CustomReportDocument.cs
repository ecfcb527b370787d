// Remplaçant du document rendu par le moteur CustomReports : ses lignes, imprimées telles quelles par
// System.Drawing.Printing (Mono les passe à CUPS) ou écrites dans un PDF (PDFsharp), sans autre mise en page que la
// coupure des lignes plus larges que la page, suivies, quand le rapport a un format, de la ligne « format : {id} ».
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using LoadResources;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace CustomReports
{
	public class CustomReportDocument
	{
		public readonly string Nom;
		public readonly IReadOnlyList<string> Lignes;
		/// <summary>L'identifiant du format du rapport qui a rendu le document ; "" sans format.</summary>
		internal readonly string Format;
		private static readonly object _Verrou = new object();

		internal CustomReportDocument(string nom, IEnumerable<string> lignes, string format)
		{
			Nom = nom;
			Lignes = lignes.ToList().AsReadOnly();
			Format = format;
		}

		/// <summary>
		/// Les lignes imprimées ou écrites : celles du document, puis « format : {id} » quand il a un format.
		/// </summary>
		internal IReadOnlyList<string> LignesRendues
		{
			get { return string.IsNullOrEmpty(Format) ? Lignes : Lignes.Concat(new[] { "format : " + Format }).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Imprime le document sur l'imprimante ; rend le titre du travail d'impression (le nom du rapport suivi d'un
		/// tiret et de 8 caractères uniques), que l'imprimante PDF de CUPS reprend dans le nom de son fichier.
		/// </summary>
		public string Print(string imprimante)
		{
			return Imprimer(imprimante, Nom, new[] { LignesRendues });
		}

		/// <summary>
		/// Imprime les pages (une liste de lignes chacune, continuée sur la page suivante quand elle est trop longue)
		/// en un travail ; lève InvalidOperationException si l'imprimante n'est pas installée. Les lignes sont écrites
		/// en DejaVu Sans Mono (paquet Debian fonts-dejavu-core), police sans ligature : le texte du PDF que l'imprimante
		/// PDF de CUPS en tire est celui des lignes, coupées après un espace quand elles sont plus larges que la page.
		/// </summary>
		internal static string Imprimer(string imprimante, string nom, IList<IReadOnlyList<string>> pages)
		{
			if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(imprimante))
				throw new InvalidOperationException(LoadPack.StringFormat("L'imprimante « {0} » n'est pas installée.", imprimante));
			string titre = nom + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			lock (_Verrou)
			{
				using (PrintDocument document = new PrintDocument())
				using (Font police = new Font("DejaVu Sans Mono", 9f))
				{
					document.PrinterSettings.PrinterName = imprimante;
					document.DocumentName = titre;
					document.PrintController = new ControleurImpression();
					int page = 0, ligne = 0;
					List<string> morceaux = null;
					document.PrintPage += (sender, e) =>
					{
						// en points : l'unité par défaut (Display) vaut 1/100 de pouce sous Windows, mais 1 point sous Mono ;
						// les marges (MarginBounds) sont en 1/100 de pouce
						e.Graphics.PageUnit = GraphicsUnit.Point;
						float haut = e.MarginBounds.Top * 0.72f, bas = e.MarginBounds.Bottom * 0.72f, y = haut, hauteur = police.GetHeight(e.Graphics);
						if (morceaux == null)
							morceaux = pages[page].SelectMany(l => Couper(l, t => e.Graphics.MeasureString(t, police).Width, e.MarginBounds.Width * 0.72f)).ToList();
						for (; ligne < morceaux.Count && (y == haut || y + hauteur <= bas); ligne++, y += hauteur)
							e.Graphics.DrawString(morceaux[ligne], police, Brushes.Black, e.MarginBounds.Left * 0.72f, y);
						if (ligne >= morceaux.Count)
						{
							page++;
							ligne = 0;
							morceaux = null;
						}
						e.HasMorePages = page < pages.Count;
					};
					document.Print();
				}
			}
			return titre;
		}

		/// <summary>
		/// Écrit le document dans le fichier PDF, sur des pages de la taille donnée en millimètres (A4 sans taille), ses
		/// lignes coupées après un espace quand elles sont plus larges que la page.
		/// </summary>
		internal void EcrirePdf(string chemin, XRect? taillePage)
		{
			PoliceRapport.Installer();
			XUnit largeur = XUnit.FromMillimeter(taillePage.HasValue && taillePage.Value.Width > 0 ? taillePage.Value.Width : 210);
			XUnit hauteur = XUnit.FromMillimeter(taillePage.HasValue && taillePage.Value.Height > 0 ? taillePage.Value.Height : 297);
			XFont police = new XFont("DejaVu Sans", 8);
			double marge = XUnit.FromMillimeter(5).Point, interligne = police.GetHeight(), y = marge;
			using (PdfDocument pdf = new PdfDocument())
			{
				pdf.Info.Title = Nom;
				XGraphics graphique = null;
				void NouvellePage()
				{
					graphique?.Dispose();
					PdfPage page = pdf.AddPage();
					page.Width = largeur;
					page.Height = hauteur;
					graphique = XGraphics.FromPdfPage(page);
					y = marge;
				}
				NouvellePage();
				foreach (string ligne in LignesRendues)
					foreach (string morceau in Couper(ligne, t => graphique.MeasureString(t, police).Width, largeur.Point - 2 * marge).ToList())
					{
						if (y != marge && y + interligne > hauteur.Point - marge)
							NouvellePage();
						graphique.DrawString(morceau, police, XBrushes.Black, marge, y, XStringFormats.TopLeft);
						y += interligne;
					}
				graphique.Dispose();
				pdf.Save(chemin);
			}
		}

		/// <summary>
		/// Les morceaux de la ligne qui tiennent dans la largeur (mesurée par mesure), coupée après un espace quand il y
		/// en a un, sinon au dernier caractère qui tient.
		/// </summary>
		private static IEnumerable<string> Couper(string ligne, Func<string, double> mesure, double largeur)
		{
			while (ligne.Length > 1 && mesure(ligne) > largeur)
			{
				int n = ligne.Length - 1;
				while (n > 1 && mesure(ligne.Substring(0, n)) > largeur)
					n--;
				int espace = ligne.LastIndexOf(' ', n - 1);
				if (espace > 0)
					n = espace + 1;
				yield return ligne.Substring(0, n).TrimEnd();
				ligne = ligne.Substring(n);
			}
			yield return ligne;
		}
	}
}
