using System.Globalization;

namespace RepGestionBase
{
	/// <summary>
	/// Mise en forme des numéros des documents tracés pour la NF525.
	/// </summary>
	public static class Signature
	{
		/// <summary>
		/// Le numéro interne d'un document (le numéro de sa vente) tel qu'il est écrit au journal NF525 : sur 10
		/// chiffres, complété de zéros à gauche.
		/// </summary>
		public static string FormatNF525DocumentNoInterne(long no)
		{
			// D10 pads to at least 10 digits: 42 gives "0000000042". A longer number is not cut.
			return no.ToString("D10", CultureInfo.InvariantCulture);
		}
	}
}
