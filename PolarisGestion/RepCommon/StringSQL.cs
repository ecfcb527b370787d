using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RepCommon
{
	public static class StringSQL
	{
		/// <summary>
		/// Date et heure au format d'un littéral SQL (sans les apostrophes).
		/// </summary>
		public static string FormatSQLDateTime(DateTime date)
		{
			// Invariant culture keeps the '-' and ':' separators whatever the culture of the
			// machine; fff always writes three digits of milliseconds.
			return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Date au format d'un littéral SQL (sans les apostrophes).
		/// </summary>
		public static string FormatSQLDate(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Lit un décimal écrit comme en SQL (point décimal).
		/// </summary>
		public static decimal SQLToDecimal(string valeur)
		{
			// NumberStyles.Number accepts a sign, spaces and ',' group separators, but no
			// exponent, so "1.5E3" throws a FormatException.
			return decimal.Parse(valeur, NumberStyles.Number, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Date et heure lues d'un texte SQL (yyyy-MM-dd[ HH:mm:ss[.fff]]) ; DateTime.MinValue si illisible.
		/// </summary>
		public static DateTime FromSQLDateTime(string valeur)
		{
			DateTime date;
			// The formats are tried in turn. With no zone in the text, the date comes back with
			// Kind Unspecified. A null text fails to parse and gives MinValue.
			if (DateTime.TryParseExact(valeur, new[] { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" },
				CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;
			return DateTime.MinValue;
		}

		/// <summary>
		/// Échappe le texte pour l'écrire entre apostrophes dans une requête SQL.
		/// </summary>
		public static string AddSlash(string valeur)
		{
			// Only the apostrophe is doubled, which SQL reads as one apostrophe. Null becomes an
			// empty literal, not NULL.
			return valeur == null ? "" : valeur.Replace("'", "''");
		}

		/// <summary>
		/// Numéro de téléphone tel qu'il est enregistré : ses chiffres, et le + d'un indicatif.
		/// </summary>
		public static string PhoneNumberToSQL(string numero)
		{
			if (numero == null)
				return "";
			string chiffres = new string(numero.Where(char.IsDigit).ToArray());
			// A + counts only at the start, after blanks; all other non-digits are dropped. For
			// example "+1 (234) 56" gives "+123456".
			return numero.TrimStart().StartsWith("+") ? "+" + chiffres : chiffres;
		}

		/// <summary>
		/// Contenu d'une liste IN : « a, b, c ».
		/// </summary>
		public static string GenerationIN(IEnumerable<string> valeurs)
		{
			// Values are joined as they are, without quotes or escaping: text values go through
			// GenerationINCote. An empty sequence gives "".
			return string.Join(", ", valeurs);
		}

		public static string GenerationIN(IEnumerable<long> valeurs)
		{
			return string.Join(", ", valeurs);
		}

		public static string GenerationIN(IEnumerable<ulong> valeurs)
		{
			return string.Join(", ", valeurs);
		}

		public static string GenerationIN(params int[] valeurs)
		{
			return string.Join(", ", valeurs);
		}

		/// <summary>
		/// Contenu d'une liste IN de textes : « 'a', 'b' ».
		/// </summary>
		public static string GenerationINCote(string[] valeurs)
		{
			// Each value is escaped and quoted, and a null element becomes ''.
			return string.Join(", ", valeurs.Select(v => "'" + AddSlash(v) + "'"));
		}
	}
}
