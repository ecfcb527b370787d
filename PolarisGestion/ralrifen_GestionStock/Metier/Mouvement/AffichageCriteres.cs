using System.ComponentModel;

namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// Ce qu'une édition de saisie par codes barres montre des critères (couleur…) et de la taille de chaque article.
	/// </summary>
	public enum AffichageCriteres
	{
		/// <summary>
		/// Each value shows more than the one before it.
		/// </summary>
		[Description("Sans critère ni taille")]
		Aucun = 0,
		[Description("Critère")]
		Critere = 1,
		[Description("Critère et taille")]
		CritereEtTaille = 2
	}
}
