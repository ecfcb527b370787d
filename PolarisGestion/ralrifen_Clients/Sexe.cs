namespace ralrifen_Clients
{
	/// <summary>
	/// Sexe d'un client (membre.sexe).
	/// </summary>
	public enum Sexe
	{
		/// <summary>
		/// Values are stored in membre.sexe, so they must keep their numbers.
		/// </summary>
		Homme = 0,
		Femme = 1
	}
}
