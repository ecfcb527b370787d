using System.ComponentModel;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Statut d'une ligne vendue (si_detcdecli.statut_vte).
	/// </summary>
	public enum StatutVte
	{
		/// <summary>
		/// Stored as 0 in statut_vte. Description holds its label.
		/// </summary>
		[Description("Vente")]
		Vente = 0
	}
}
