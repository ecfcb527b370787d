using System.ComponentModel;

namespace ralrifen_GestionStock.QueVeuxTu
{
	/// <summary>
	/// Ce qu'une ligne vendue (detvte.taction) fait au stock de son article.
	/// </summary>
	public enum TAction
	{
		/// <summary>Une unité sort du stock : l'article est vendu (stock diminué de la quantité).</summary>
		[Description("Unité sortie")]
		TA_UniteSortie = 1,
		/// <summary>Vente : la même action, sous son nom court.</summary>
		Vente = TA_UniteSortie
	}
}
