namespace TemplateObjet
{
	/// <summary>
	/// Alignement du contenu d'une cellule de browse.
	/// </summary>
	public enum PContentAlignment
	{
		MiddleLeft
	}
}
