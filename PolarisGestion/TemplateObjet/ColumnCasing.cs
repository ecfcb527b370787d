namespace TemplateObjet
{
	/// <summary>
	/// Mise en forme du texte d'une colonne de browse.
	/// </summary>
	public enum ColumnCasing
	{
		/// <summary>
		/// The only member, with value 0, so it is also the default of an unset field.
		/// </summary>
		Style
	}
}
