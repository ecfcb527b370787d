using System.ComponentModel;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Type d'un bon (bon.type_bon) : les bons qu'un client utilise comme règlement.
	/// </summary>
	public enum TypeBon
	{
		/// <summary>
		/// These numbers are stored in bon.type_bon, so existing values must keep their number.
		/// </summary>
		[Description("Avoir")]
		Avoir = 0,
		[Description("Bon de réduction")]
		Reduction = 1,
		[Description("Bon de carte de fidélité")]
		CarteFid = 2
	}
}
