using System.Collections.Generic;

namespace TemplateObjet.Interfaces
{
	/// <summary>
	/// Description d'un fichier distribué (rapport, brique d'édition, colonne de browse...).
	/// </summary>
	public interface IRemoteFileDesc
	{
		/// <summary>
		/// UID des fichiers distribués dont celui-ci dépend.
		/// </summary>
		List<string> CollectDependencyUID();
	}
}
