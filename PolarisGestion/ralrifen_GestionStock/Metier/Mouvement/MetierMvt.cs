using System.ComponentModel;

namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// Les mouvements de stock (commandes, réceptions, transferts).
	/// </summary>
	public static class MetierMvt
	{
		/// <summary>
		/// Le type réel d'un bon de mouvement ; sa valeur entière numérote les rapports personnalisés de ses bons
		/// (paramètres BON_CR_TYPE{valeur}_{variante}).
		/// </summary>
		public enum TypeRealMvt
		{
			/// <summary>
			/// Values appear in report parameter names (Reception gives BON_CR_TYPE2_…), so
			/// renumbering breaks existing settings.
			/// </summary>
			[Description("Aucun")]
			Aucun = 0,
			[Description("Commande")]
			Commande = 1,
			[Description("Réception")]
			Reception = 2,
			[Description("Transfert")]
			Transfert = 3
		}
	}
}
