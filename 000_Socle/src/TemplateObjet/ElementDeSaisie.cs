namespace TemplateObjet
{
	/// <summary>
	/// Éléments de saisie, repérés par les attributs TagFiltre et TagNInterne.
	/// Aucun membre n'est nommé par le code livré.
	/// </summary>
	public enum ElementDeSaisie
	{
	}
}
