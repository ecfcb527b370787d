using System;

namespace LoadResources
{
	/// <summary>
	/// Textes de l'interface. Le français est la langue des sources : aucun pack de langue n'est livré,
	/// le texte est donc rendu tel quel.
	/// </summary>
	public static class LoadPack
	{
		public static string Translate(string text)
		{
			return text;
		}

		/// <summary>
		/// Marque un texte à traduire plus tard (à l'affichage) et le rend tel quel.
		/// </summary>
		public static string PseudoTranslate(string text)
		{
			return text;
		}

		/// <summary>
		/// La culture de l'interface : le français, langue des sources.
		/// </summary>
		public static System.Globalization.CultureInfo CurrentCulture
		{
			// Always fr-FR, whatever the thread culture; GetCultureInfo hands back a cached,
			// read-only instance.
			get { return System.Globalization.CultureInfo.GetCultureInfo("fr-FR"); }
		}

		/// <summary>
		/// Only the format goes through Translate, not the arguments. No provider is passed, so
		/// numbers and dates follow the thread culture, not CurrentCulture.
		/// </summary>
		public static string StringFormat(string format, params object[] args)
		{
			return string.Format(Translate(format), args);
		}

		/// <summary>
		/// Taille lisible (octets, Ko, Mo, Go).
		/// </summary>
		public static string FormatSize(bool abrege, long octets)
		{
			// Divides by 1024 until below 1024 or at the last unit. For example, 1536 gives 1.5
			// Ko, with the decimal separator of the thread culture, and 5 Go or more stays in Go.
			string[] unites = abrege ? new[] { "o", "Ko", "Mo", "Go" } : new[] { "octets", "kilo-octets", "méga-octets", "giga-octets" };
			double taille = octets;
			int unite = 0;
			while (taille >= 1024 && unite < unites.Length - 1)
			{
				taille /= 1024;
				unite++;
			}
			return string.Format("{0:0.#} {1}", taille, unites[unite]);
		}

		/// <summary>
		/// Nom du produit, tel qu'il se présente aux serveurs qu'il appelle.
		/// </summary>
		public static string ProductName
		{
			get { return "Polaris Gestion"; }
		}

		/// <summary>
		/// Version du produit en texte : majeure.mineure.construction, suivie de la révision quand elle n'est pas nulle.
		/// </summary>
		public static string ProductVersionToString()
		{
			Version version = ProductVersion;
			return version.Revision > 0 ? version.ToString(4) : version.ToString(3);
		}

		/// <summary>
		/// Version du produit (celle de la bibliothèque Polaris).
		/// </summary>
		public static Version ProductVersion
		{
			get { return typeof(LoadPack).Assembly.GetName().Version; }
		}
	}
}
