using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Port
{
	/// <summary>
	/// Le port USB d'une imprimante de tickets. Chaque appareil est un fichier du dossier Dossier (réglage
	/// DossierUSB du programme) : son nom est le nom de l'appareil et il reçoit les octets écrits sur le port.
	/// Un appareil débranché est un fichier absent. L'écriture sur le port : USB.Ecriture.cs.
	/// </summary>
	public partial class USB
	{
		/// <summary>
		/// Préfixe que SaisieParamUSB met devant les appareils de GetEnumNextGen (TOptionUSB.DiversUSB).
		/// </summary>
		private const string PrefixeNextGen = "NEXT:";

		/// <summary>
		/// Le dossier des appareils USB : lu du réglage DossierUSB (appSettings du fichier de configuration du
		/// programme), modifiable (tests). Null ou vide : aucun appareil.
		/// </summary>
		public static string Dossier = DossierDuReglage();

		/// <summary>
		/// Un appareil USB « next generation » : USBPRINT est son chemin, précédé de « \\?\ » (4 caractères).
		/// </summary>
		public class USBPrinNextGen
		{
			public string USBPRINT;
		}

		/// <summary>
		/// Les appareils branchés : un par fichier du dossier, par nom.
		/// </summary>
		public static IEnumerable<USBPrinNextGen> GetEnumNextGen()
		{
			// Copied once so the checks and the listing use the same value even if the static
			// field is reassigned in between.
			string dossier = Dossier;
			if (string.IsNullOrEmpty(dossier) || !Directory.Exists(dossier))
				return Enumerable.Empty<USBPrinNextGen>();
			return Directory.GetFiles(dossier)
				.Select(f => Path.GetFileName(f))
				.OrderBy(n => n, StringComparer.Ordinal)
				.Select(n => new USBPrinNextGen { USBPRINT = @"\\?\" + n })
				.ToList();
		}

		/// <summary>
		/// Le fichier de l'appareil nommé nom (sans dossier) ; null sans dossier ou pour un nom vide ou qui sort du dossier.
		/// </summary>
		internal static string CheminAppareil(string nom)
		{
			string dossier = Dossier;
			// Names with a directory part are refused so Path.Combine cannot leave the folder: for
			// "sub\p" GetFileName gives "p", which differs from the name, so the result is null.
			if (string.IsNullOrEmpty(dossier) || string.IsNullOrEmpty(nom) || nom != Path.GetFileName(nom))
				return null;
			return Path.Combine(dossier, nom);
		}

		/// <summary>
		/// La valeur du réglage DossierUSB du fichier de configuration du programme (null s'il n'y en a pas).
		/// </summary>
		private static string DossierDuReglage()
		{
			// Without a configuration file this returns null, which means no devices rather than
			// an error.
			string configuration = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			if (string.IsNullOrEmpty(configuration) || !File.Exists(configuration))
				return null;
			XmlDocument document = new XmlDocument();
			// A malformed or unreadable file throws here. This runs from the static initializer of
			// Dossier, so the first use of USB then fails with TypeInitializationException.
			document.Load(configuration);
			// Only the first add element with this key is used. GetAttribute returns an empty
			// string when value is missing, and Dossier treats empty as no folder.
			XmlElement reglage = document.SelectSingleNode("/configuration/appSettings/add[@key='DossierUSB']") as XmlElement;
			return reglage == null ? null : reglage.GetAttribute("value");
		}
	}
}
