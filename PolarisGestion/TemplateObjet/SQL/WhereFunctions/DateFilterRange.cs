/*
 * Appends a lower-bounded date condition on one field to a list query's address; the upper bound
 * is DateTime.MaxValue in the same format.
 */
using System;
using System.Globalization;
using System.Text;

namespace TemplateObjet.SQL.WhereFunctions
{
	/// <summary>
	/// Condition de date au plus tôt : filter[champ]=[depuis,9999-12-31 23:59:59]&amp;date=1 (intervalle bornes
	/// comprises, dates au format yyyy-MM-dd HH:mm:ss).
	/// </summary>
	public class DateFilterRange : IFilter
	{
		private const string FormatDate = "yyyy-MM-dd HH:mm:ss";

		private readonly string _Champ;
		private readonly DateTime _Depuis;

		public DateFilterRange(string champ, DateTime depuis)
		{
			if (string.IsNullOrEmpty(champ))
				throw new ArgumentException("Le champ d'un filtre est obligatoire", "champ");
			_Champ = champ;
			_Depuis = depuis;
		}

		public void CompleteQuery(StringBuilder url)
		{
			// Invariant culture keeps the format independent of the user's settings; escaping
			// turns each bound's space into %20 and its colons into %3A.
			url.Append("&filter[").Append(_Champ).Append("]=[")
				.Append(Uri.EscapeDataString(_Depuis.ToString(FormatDate, CultureInfo.InvariantCulture)))
				.Append(",")
				.Append(Uri.EscapeDataString(DateTime.MaxValue.ToString(FormatDate, CultureInfo.InvariantCulture)))
				.Append("]&date=1");
		}
	}
}
