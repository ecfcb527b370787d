using System;

namespace IOLicence
{
	/// <summary>
	/// Options de la licence Polaris.
	/// </summary>
	[Flags]
	public enum IOLicenceOptions
	{
		/// <summary>
		/// One bit per option; GetOptionNb looks up single options, not combinations.
		/// </summary>
		None = 0,
		AutoSave = 0x01,
		Purge = 0x02,
		Fiscalisation = 0x04,
		Stock = 0x08,
		SingleStock = 0x10,
		BridgePrestaShop = 0x20
	}
}
