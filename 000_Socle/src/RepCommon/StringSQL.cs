using System.Globalization;

namespace RepCommon
{
	public static class StringSQL
	{
		/// <summary>
		/// Lit un décimal écrit comme en SQL (point décimal).
		/// </summary>
		public static decimal SQLToDecimal(string valeur)
		{
			return decimal.Parse(valeur, NumberStyles.Number, CultureInfo.InvariantCulture);
		}
	}
}
