namespace sydaZo.TransportIntegration
{
	/// <summary>
	/// Le web service d'expédition d'un transporteur (TransportIntegrationParams.Type).
	/// </summary>
	public enum TransportServiceType
	{
		/// <summary>Étiquettes Colissimo (ParamsColissimo).</summary>
		WebserviceColissimo
	}
}
