using System.ComponentModel;

namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// Ce que saisit une saisie par codes barres (OptionSaisieBarre.TypeSaisie).
	/// </summary>
	public enum TypeSaisie
	{
		/// <summary>
		/// Values are implicit, counting from 0 in declaration order, so inserting a member
		/// renumbers every member after it.
		/// </summary>
		[Description("Changement de prix")]
		ChangementPrix,
		[Description("Inventaire")]
		Inventaire,
		[Description("Réception")]
		Livraison,
		[Description("Retour fournisseur")]
		RetourFournisseur,
		[Description("Transfert")]
		Transfert,
		[Description("Bon de transfert")]
		BonTransfert
	}
}
