namespace RepMetier
{
	/// <summary>
	/// Contexte de construction des tables d'un objet métier : l'objet qui les porte.
	/// </summary>
	public class ContexteCMetier
	{
		/// <summary>
		/// Given during the CMetier constructor, before its tables are assigned.
		/// </summary>
		public readonly CMetier Metier;

		public ContexteCMetier(CMetier metier)
		{
			Metier = metier;
		}
	}
}
