namespace TemplateObjet
{
	/// <summary>
	/// Suivi d'un traitement long (progression, annulation).
	/// </summary>
	public class ProgressTraitment
	{
	}
}
