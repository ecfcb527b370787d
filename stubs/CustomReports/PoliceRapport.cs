// Remplaçant des polices du moteur CustomReports : PDFsharp ne trouve pas seul les polices hors de Windows ; toute
// police demandée par un rapport écrit en PDF est DejaVu Sans (paquet Debian fonts-dejavu-core).
using System.IO;
using PdfSharp.Fonts;

namespace CustomReports
{
	internal class PoliceRapport : IFontResolver
	{
		private const string Fichier = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
		private static readonly object _Verrou = new object();

		/// <summary>
		/// Donne cette police à PDFsharp, s'il n'en a pas d'autre.
		/// </summary>
		internal static void Installer()
		{
			lock (_Verrou)
				if (GlobalFontSettings.FontResolver == null)
					GlobalFontSettings.FontResolver = new PoliceRapport();
		}

		public FontResolverInfo ResolveTypeface(string famille, bool gras, bool italique)
		{
			return new FontResolverInfo("DejaVuSans");
		}

		public byte[] GetFont(string face)
		{
			return File.ReadAllBytes(Fichier);
		}
	}
}
