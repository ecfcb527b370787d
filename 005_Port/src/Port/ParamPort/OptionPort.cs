namespace ParamPort
{
	/// <summary>
	/// Les éditeurs de chaque type de port.
	/// </summary>
	public static class OptionPort
	{
		/// <summary>
		/// Indicé par (int)Port.TypePortParam. Les éditeurs USB (tickets ESC/POS, étiquettes Eltron) ne sont pas
		/// encore écrits ; TOptionPrinterDriver imprime lui-même et n'en demande aucun.
		/// </summary>
		public static readonly EditeursPort[] Assembly = new EditeursPort[]
		{
			new EditeursPort(),	// Usb
			new EditeursPort(),	// Printer
		};
	}
}
