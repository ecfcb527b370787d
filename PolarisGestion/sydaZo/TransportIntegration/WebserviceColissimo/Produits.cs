namespace sydaZo.TransportIntegration.WebserviceColissimo
{
	/// <summary>
	/// Codes produit Colissimo : le nom du membre est le code envoyé au web service.
	/// </summary>
	public enum Produits
	{
		/// <summary>
		/// No explicit values are given, so DOM is 0 and COLI is 4, and reordering the members
		/// renumbers them.
		/// </summary>
		DOM,
		DOS,
		COM,
		CDS,
		COLI
	}
}
