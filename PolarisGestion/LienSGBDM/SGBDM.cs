using System.Collections.Generic;
using RepGestionSQL;

namespace LienSGBDM
{
	/// <summary>
	/// Les bases de données du programme : la liste globale de ses connexions, que le programme remplit à son
	/// démarrage (le serveur y met le pool de sa chaîne de connexion) et que lisent les éditions qui ne reçoivent
	/// pas de contexte (le brouillard de caisse).
	/// </summary>
	public static class SGBDM
	{
		/// <summary>
		/// Starts as an empty list, so before startup fills it, readers find no connection rather
		/// than null.
		/// </summary>
		public static List<Pool> ListeConnexions { get; set; } = new List<Pool>();
	}
}
