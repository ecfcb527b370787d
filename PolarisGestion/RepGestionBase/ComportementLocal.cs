using ralrifen_Ventes.Metier;

namespace RepGestionBase
{
	/// <summary>
	/// Le comportement du poste, lu dans les paramètres utilisateur (ParamsUtilisateur.LocalComportement).
	/// </summary>
	public class ComportementLocal
	{
		/// <summary>Les options de la vente en caisse.</summary>
		public readonly OptionVente OptionVente;

		/// <summary>
		/// Built by ParamsUtilisateur.LocalComportement, which keeps one for each parameter set;
		/// OptionVente reads from those parameters.
		/// </summary>
		internal ComportementLocal(ParamsUtilisateur parametres)
		{
			OptionVente = new OptionVente(parametres);
		}
	}
}
