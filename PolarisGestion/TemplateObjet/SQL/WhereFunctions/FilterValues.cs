using System;
using System.Collections.Generic;
using System.Text;

namespace TemplateObjet.SQL.WhereFunctions
{
	/// <summary>
	/// Condition d'appartenance d'un champ à une liste de valeurs (OU) : filter[champ]=[v1|v2|…].
	/// Les valeurs sont relevées à la construction ; les vides et les doublons sont écartés. Sans valeur, la
	/// condition ne retient rien.
	/// </summary>
	public class FilterValues : IFilter
	{
		private readonly string _Champ;
		private readonly List<string> _Valeurs = new List<string>();

		public FilterValues(string champ, IEnumerable<string> valeurs)
		{
			if (string.IsNullOrEmpty(champ))
				throw new ArgumentException("Le champ d'un filtre est obligatoire", "champ");
			_Champ = champ;
			if (valeurs != null)
			{
				// Duplicates use exact, case-sensitive equality, and first-seen order is kept.
				// Example: {"a", "", "b", "a"} gives filter[c]=[a|b].
				HashSet<string> vues = new HashSet<string>();
				foreach (string valeur in valeurs)
					if (!string.IsNullOrEmpty(valeur) && vues.Add(valeur))
						_Valeurs.Add(valeur);
			}
		}

		public void CompleteQuery(StringBuilder url)
		{
			url.Append("&filter[").Append(_Champ).Append("]=[");
			for (int i = 0; i < _Valeurs.Count; ++i)
			{
				if (i > 0)
					url.Append("|");
				// Each value is escaped on its own, so a '|' inside a value becomes %7C and cannot
				// split it.
				url.Append(Uri.EscapeDataString(_Valeurs[i]));
			}
			url.Append("]");
		}
	}
}
