namespace InfosReaders
{
	/// <summary>
	/// Un magasin tel qu'il est lu (magasin), en lecture seule.
	/// </summary>
	public class InfosMagasin
	{
		public readonly string NoMagasin;
		/// <summary>Pays du magasin ; null s'il n'en a pas.</summary>
		public readonly string NoPays;
		/// <summary>Monnaie du magasin ; null s'il n'en a pas.</summary>
		public readonly InfosMonnaie Monnaie;

		/// <summary>
		/// Only this assembly builds it; a null country or currency is kept as null.
		/// </summary>
		internal InfosMagasin(string noMagasin, string noPays, InfosMonnaie monnaie)
		{
			NoMagasin = noMagasin;
			NoPays = noPays;
			Monnaie = monnaie;
		}
	}
}
