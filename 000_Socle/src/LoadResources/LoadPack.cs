namespace LoadResources
{
	/// <summary>
	/// Textes de l'interface. Le français est la langue des sources : aucun pack de langue n'est livré,
	/// le texte est donc rendu tel quel.
	/// </summary>
	public static class LoadPack
	{
		public static string Translate(string text)
		{
			return text;
		}
	}
}
