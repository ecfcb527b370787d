using System;
using System.Linq;
using System.Text.RegularExpressions;
using RepGestionBase;

namespace TemplateObjet.API
{
	public static class FormatString
	{
		/// <summary>
		/// Échappe le texte pour l'écrire entre apostrophes dans une requête SQL.
		/// </summary>
		public static string SqlEscape(string texte)
		{
			// null gives "". Example: O'Neil becomes O''Neil, ready to sit between apostrophes.
			return texte == null ? "" : texte.Replace("'", "''");
		}

		/// <summary>
		/// Coupe le texte à longueur caractères.
		/// </summary>
		public static string Trunc(string texte, int longueur)
		{
			// A null text comes back null. Example: ("abcdef", 4) gives "abcd".
			if (texte == null || texte.Length <= longueur) return texte;
			return texte.Substring(0, longueur);
		}

		/// <summary>
		/// Coupe le texte à longueur caractères, le dernier remplacé par fin quand il est coupé.
		/// </summary>
		public static string Trunc(string texte, int longueur, char fin)
		{
			if (texte == null || texte.Length <= longueur) return texte;
			// The result is exactly longueur characters long: ("abcdef", 4, '…') gives "abc…".
			// When the text is cut, longueur must be at least 1, or Substring throws.
			return texte.Substring(0, longueur - 1) + fin;
		}

		/// <summary>
		/// Le texte est un numéro de téléphone (un + d'indicatif possible, puis 6 à 15 chiffres ; espaces, points, tirets
		/// et parenthèses ignorés) ; avec mobile, un numéro de portable du pays : il suit un des formats de portable du pays
		/// (pays.format_tel_mobile, séparés par ; | ou , ; # y tient lieu d'un chiffre, ex. « 06########;07######## »).
		/// </summary>
		public static bool IsPhone(string telephone, ParamsUtilisateur userParams, long noPays, bool mobile)
		{
			string numero = SansSeparateurs(telephone);
			// Separators are removed first, so "01 23 45 67 89" is tested as "0123456789" (10
			// digits).
			if (!Regex.IsMatch(numero, @"^\+?[0-9]{6,15}$"))
				return false;
			if (!mobile)
				return true;
			// An empty format list accepts no mobile number.
			foreach (string format in userParams.GetFormatTelMobile(noPays).Split(new[] { ';', '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string masque = SansSeparateurs(format);
				// Masks go through the same separator removal and must have the same length. '#'
				// accepts any digit, any other character must match. Example: "06########" accepts
				// only 10-character numbers starting with 06.
				if (masque.Length == numero.Length && masque.Zip(numero, (m, c) => m == '#' ? char.IsDigit(c) : m == c).All(ok => ok))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Prénom mis en forme : chaque partie (séparée par espace, tiret ou apostrophe) en majuscule initiale, le reste en minuscules.
		/// </summary>
		public static string StylePrenom(string prenom)
		{
			if (string.IsNullOrEmpty(prenom))
				return prenom;
			// Lowercasing the whole text first turns "jEAN-pierre" into "Jean-Pierre". A name made
			// only of spaces gives "".
			char[] lettres = prenom.Trim().ToLower().ToCharArray();
			for (int i = 0; i < lettres.Length; i++)
			{
				if (i == 0 || lettres[i - 1] == ' ' || lettres[i - 1] == '-' || lettres[i - 1] == '\'')
					lettres[i] = char.ToUpper(lettres[i]);
			}
			return new string(lettres);
		}

		/// <summary>
		/// Le texte avec sa première lettre en majuscule, le reste inchangé.
		/// </summary>
		public static string UcFirst(string texte)
		{
			if (string.IsNullOrEmpty(texte))
				return texte;
			return char.ToUpper(texte[0]) + texte.Substring(1);
		}

		/// <summary>
		/// La première des chaînes qui n'est ni nulle ni vide (espaces compris) ; "" s'il n'y en a pas.
		/// </summary>
		public static string PremiereChaineNonVide(params string[] chaines)
		{
			// Blank strings count as empty, so ("  ", "x") gives "x".
			return chaines.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "";
		}

		/// <summary>
		/// Le code mis en forme pour une police code barre : un EAN13 (13 chiffres, clé juste) codé pour la police EAN13
		/// (RepCommon.CodeBars.Format), tout autre code tel quel, sans espaces autour.
		/// </summary>
		public static string FormatageCodeBarre(string code)
		{
			string texte = (code ?? "").Trim();
			// A 13-digit code whose check key is wrong is returned as plain text.
			if (Regex.IsMatch(texte, "^[0-9]{13}$") && RepCommon.CodeBars.VerifCle(texte))
				return RepCommon.CodeBars.Format(texte);
			return texte;
		}

		private static string SansSeparateurs(string texte)
		{
			// Removes whitespace, '.', '-', '(' and ')'. '+' is kept for the regex. null gives "".
			return new string((texte ?? "").Where(c => !char.IsWhiteSpace(c) && c != '.' && c != '-' && c != '(' && c != ')').ToArray());
		}
	}
}
