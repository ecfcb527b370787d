/*
 * Appends an equality condition on one field to a list query's address, escaping only the value.
 */
using System;
using System.Text;

namespace TemplateObjet.SQL.WhereFunctions
{
	/// <summary>
	/// Condition d'égalité d'un champ à une valeur : filter[champ]=[valeur].
	/// </summary>
	public class FilterRange : IFilter
	{
		private readonly string _Champ;
		private readonly string _Valeur;

		public FilterRange(string champ, string valeur)
		{
			if (string.IsNullOrEmpty(champ))
				throw new ArgumentException("Le champ d'un filtre est obligatoire", "champ");
			_Champ = champ;
			// A null value becomes an empty one, so the condition reads filter[champ]=[].
			_Valeur = valeur ?? "";
		}

		public void CompleteQuery(StringBuilder url)
		{
			url.Append("&filter[").Append(_Champ).Append("]=[").Append(Uri.EscapeDataString(_Valeur)).Append("]");
		}
	}
}
