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
			return texte == null ? "" : texte.Replace("'", "''");
		}

		/// <summary>
		/// Coupe le texte à longueur caractères.
		/// </summary>
		public static string Trunc(string texte, int longueur)
		{
			if (texte == null || texte.Length <= longueur) return texte;
			return texte.Substring(0, longueur);
		}

		/// <summary>
		/// Coupe le texte à longueur caractères, le dernier remplacé par fin quand il est coupé.
		/// </summary>
		public static string Trunc(string texte, int longueur, char fin)
		{
			if (texte == null || texte.Length <= longueur) return texte;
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
			if (!Regex.IsMatch(numero, @"^\+?[0-9]{6,15}$"))
				return false;
			if (!mobile)
				return true;
			foreach (string format in userParams.GetFormatTelMobile(noPays).Split(new[] { ';', '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string masque = SansSeparateurs(format);
				if (masque.Length == numero.Length && masque.Zip(numero, (m, c) => m == '#' ? char.IsDigit(c) : m == c).All(ok => ok))
					return true;
			}
			return false;
		}

		private static string SansSeparateurs(string texte)
		{
			return new string((texte ?? "").Where(c => !char.IsWhiteSpace(c) && c != '.' && c != '-' && c != '(' && c != ')').ToArray());
		}
	}
}
