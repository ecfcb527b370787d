using System.Data;
using RepCommon;

namespace RepGestionSQL
{
	/// <summary>
	/// Lecture des colonnes d'un lecteur par leur nom, aussi tolérante que DataVega : NULL se lit null, 0, false ou
	/// DateTime.MinValue, GetString convertit toute colonne en texte.
	/// </summary>
	public static class DataReaderColonnes
	{
		private static DataVega Tolerant(IDataReader reader)
		{
			// A reader that is already a DataVega is used as it is, not wrapped again.
			return reader as DataVega ?? new DataVega(reader);
		}

		private static int Colonne(DataVega reader, string colonne)
		{
			return reader.GetOrdinal(colonne);
		}

		public static string GetString(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetString(Colonne(lecteur, colonne));
		}

		public static int GetInt32(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetInt32(Colonne(lecteur, colonne));
		}

		public static long GetInt64(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetInt64(Colonne(lecteur, colonne));
		}

		public static decimal GetDecimal(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetDecimal(Colonne(lecteur, colonne));
		}

		public static bool GetBoolean(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetBoolean(Colonne(lecteur, colonne));
		}

		public static System.DateTime GetDateTime(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			return lecteur.GetDateTime(Colonne(lecteur, colonne));
		}

		/// <summary>
		/// La date de la colonne ; null pour NULL.
		/// </summary>
		public static System.DateTime? GetOptDateTime(this IDataReader reader, string colonne)
		{
			DataVega lecteur = Tolerant(reader);
			int i = Colonne(lecteur, colonne);
			// IsDBNull is checked first, so NULL gives null rather than the tolerant
			// DateTime.MinValue.
			return lecteur.IsDBNull(i) ? (System.DateTime?)null : lecteur.GetDateTime(i);
		}

		/// <summary>
		/// La valeur de la colonne telle que la base la rend (un tableau pour une colonne tableau) ; null pour NULL.
		/// </summary>
		public static object GetValue(this IDataReader reader, string colonne)
		{
			// Unlike the methods above, this reads the raw reader with the lower-cased name and
			// gets no DataVega conversion.
			int i = reader.GetOrdinal(colonne.ToLower());
			return reader.IsDBNull(i) ? null : reader.GetValue(i);
		}

		/// <summary>
		/// Le texte de la première de ces colonnes qui n'est ni NULL ni vide (blancs compris) ; "" si aucune.
		/// </summary>
		public static string GetFirstNonEmpty(this IDataReader reader, params string[] colonnes)
		{
			foreach (string colonne in colonnes)
			{
				// For columns ("a", "b") with a = "  " and b = "x", the result is "x".
				string valeur = GetString(reader, colonne);
				if (!string.IsNullOrWhiteSpace(valeur))
					return valeur;
			}
			return "";
		}
	}
}
