using System.ComponentModel;

namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// L'ordre des lignes d'une édition de saisie par codes barres.
	/// </summary>
	public enum TriCriteres
	{
		/// <summary>
		/// Saisie, value 0, is the default order of the edition.
		/// </summary>
		[Description("Ordre de saisie")]
		Saisie = 0,
		[Description("Code du modèle")]
		CodeModele = 1,
		[Description("Libellé du modèle")]
		LibelleModele = 2
	}
}
