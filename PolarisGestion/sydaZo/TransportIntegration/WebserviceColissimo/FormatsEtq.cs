namespace sydaZo.TransportIntegration.WebserviceColissimo
{
	/// <summary>
	/// Formats d'impression des étiquettes Colissimo (outputPrintingType).
	/// </summary>
	public enum FormatsEtq
	{
		/// <summary>
		/// Names are sent as they are through StringEnumConverter; the order matches the stored
		/// ParamsColissimoFormatEtq value.
		/// </summary>
		PDF_A4_300dpi,
		PDF_10x15_300dpi,
		ZPL_10x15_203dpi,
		ZPL_10x15_300dpi
	}
}
