namespace InfosReaders
{
	/// <summary>
	/// La monnaie d'un magasin telle qu'elle est lue (monnaies), en lecture seule.
	/// </summary>
	public class InfosMonnaie
	{
		/// <summary>Code ISO 4217 alphabétique de la monnaie (monnaies.code_int), ex. EUR.</summary>
		public readonly string CodeISO4217Alpha;

		/// <summary>
		/// Only this assembly builds it; the code is kept as given.
		/// </summary>
		internal InfosMonnaie(string codeISO4217Alpha)
		{
			CodeISO4217Alpha = codeISO4217Alpha;
		}
	}
}
