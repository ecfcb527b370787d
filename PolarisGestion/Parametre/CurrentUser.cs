using TemplateObjet.ParamsControl;

namespace Parametre
{
	/// <summary>
	/// L'utilisateur courant du programme : ses paramètres, que le programme donne quand il ouvre la session
	/// (par exemple les ParamsUtilisateur du contexte de l'utilisateur) ; null tant qu'il ne l'a pas fait.
	/// </summary>
	public static class CurrentUser
	{
		/// <summary>
		/// Anyone can set it; readers must handle null until the session is opened.
		/// </summary>
		public static IParamsValues Params { get; set; }
	}
}
