using System.Globalization;

namespace RepCommon
{
	public static class StringSQL
	{
		/// <summary>
		/// Date et heure au format d'un littéral SQL (sans les apostrophes).
		/// </summary>
		public static string FormatSQLDateTime(System.DateTime date)
		{
			return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Lit un décimal écrit comme en SQL (point décimal).
		/// </summary>
		public static decimal SQLToDecimal(string valeur)
		{
			return decimal.Parse(valeur, NumberStyles.Number, CultureInfo.InvariantCulture);
		}
	}
}
