namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// La présentation de l'édition d'une saisie par codes barres : critères, tri, code et libellé du modèle.
	/// </summary>
	public class ParametrageEditionSaisieBarre
	{
		/// <summary>
		/// Defaults: no criterion or size, entry order, and neither model code nor model label.
		/// </summary>
		public AffichageCriteres AffichageCriteres = AffichageCriteres.Aucun;
		public TriCriteres TriCriteres = TriCriteres.Saisie;
		public bool AfficherCodeModele;
		public bool AfficherLibelleModele;
	}
}
