namespace sydaZo.TransportIntegration.WebserviceColissimo
{
	/// <summary>
	/// Commande envoyée au web service Colissimo.
	/// </summary>
	public interface IColissimoCmd
	{
	}
}
