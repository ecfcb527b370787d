namespace sydaZo.GestionCdes.Enums
{
	/// <summary>
	/// État d'une commande client (si_entcdecli.etat). Une commande soldée ne réserve plus de stock.
	/// </summary>
	public enum EtatCdeClient
	{
		/// <summary>Reçue, pas encore confirmée.</summary>
		EnCours = 0,
		/// <summary>Confirmée par le site : à préparer.</summary>
		Confirmee = 10,
		/// <summary>Vendue (livrée) ou reprise dans une autre commande : terminée.</summary>
		Soldee = 40
	}
}
