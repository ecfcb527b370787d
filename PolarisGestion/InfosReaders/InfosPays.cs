namespace InfosReaders
{
	/// <summary>
	/// Le pays d'une adresse tel qu'il est lu, en lecture seule.
	/// </summary>
	public class InfosPays
	{
		/// <summary>Numéro du pays (no_pays) ; null quand l'adresse n'a pas de pays.</summary>
		public readonly string NoPays;

		/// <summary>
		/// Only this assembly builds it; null is kept for no country.
		/// </summary>
		internal InfosPays(string noPays)
		{
			NoPays = noPays;
		}
	}
}
