using System;

namespace sydaZo.GestionCdes.Enums
{
	/// <summary>
	/// Options d'un site (si_site.flags).
	/// </summary>
	[Flags]
	public enum FlagsConfigSite
	{
		/// <summary>
		/// These are bit flags. Values combine, so each option keeps its own bit.
		/// </summary>
		DoNotBlockReservation = 0x01,
		PaiementBons = 0x02,
		RatingEnabled = 0x04,
		RatingPostModeration = 0x08
	}
}
