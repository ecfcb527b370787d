using System;

namespace RepMetier
{
	/// <summary>
	/// Un magasin (magasin).
	/// </summary>
	public class MetierMagasin
	{
		/// <summary>
		/// Drapeaux de type d'un magasin ; le site les lit aussi dans si_critmod.flags.
		/// </summary>
		[Flags]
		public enum TypeMagasins
		{
			/// <summary>Stock illimité : l'article est annoncé toujours disponible.</summary>
			StockInfini = 1
		}
	}
}
