// Remplaçant des options d'un rapport du moteur CustomReports : les valeurs, dans l'ordre où elles sont données,
// que le rapport écrit une par ligne (« clé : valeur »).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CustomReports
{
	public class CustomReportOptions
	{
		private readonly List<KeyValuePair<string, object>> _Valeurs = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// Donne la valeur de l'option ; une option déjà donnée garde sa place et prend la nouvelle valeur.
		/// </summary>
		public void Set(string cle, object valeur)
		{
			int index = _Valeurs.FindIndex(v => v.Key == cle);
			if (index >= 0)
				_Valeurs[index] = new KeyValuePair<string, object>(cle, valeur);
			else
				_Valeurs.Add(new KeyValuePair<string, object>(cle, valeur));
		}

		/// <summary>
		/// Les lignes « clé : valeur » des options.
		/// </summary>
		internal IEnumerable<string> Lignes()
		{
			return _Valeurs.Select(v => v.Key + " : " + Texte(v.Value));
		}

		/// <summary>
		/// La valeur en texte, indépendant de la culture : les listes jointes par « , », les dates en
		/// yyyy-MM-dd HH:mm:ss, les nombres avec un point décimal ; null donne "".
		/// </summary>
		private static string Texte(object valeur)
		{
			if (valeur == null)
				return "";
			if (valeur is string)
				return (string)valeur;
			if (valeur is DateTime)
				return ((DateTime)valeur).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (valeur is IEnumerable)
				return string.Join(", ", ((IEnumerable)valeur).Cast<object>().Select(Texte));
			return Convert.ToString(valeur, CultureInfo.InvariantCulture);
		}
	}
}
