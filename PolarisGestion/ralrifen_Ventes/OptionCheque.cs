using System;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Un chèque à imprimer en caisse : sa date, son montant, son ordre et la ville où il est fait.
	/// </summary>
	public class OptionCheque
	{
		/// <summary>
		/// Defaults to today, with no time part.
		/// </summary>
		public DateTime Date = DateTime.Today;
		public decimal Montant;
		public string OrdreCheque = "";
		public string Ville = "";
	}
}
