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
		/// Coupe le texte à longueur caractères, le dernier remplacé par fin quand il est coupé.
		/// </summary>
		public static string Trunc(string texte, int longueur, char fin)
		{
			if (texte == null || texte.Length <= longueur) return texte;
			return texte.Substring(0, longueur - 1) + fin;
		}
	}
}
