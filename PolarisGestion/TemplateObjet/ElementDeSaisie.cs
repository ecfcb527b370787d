namespace TemplateObjet
{
	/// <summary>
	/// Éléments de saisie, repérés par les attributs TagFiltre et TagNInterne.
	/// Le programme n'en nomme aucun.
	/// </summary>
	public enum ElementDeSaisie
	{
	}
}
