using System;

namespace RepMetier
{
	/// <summary>
	/// Documente les codes d'erreur que rend ListCheckData.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ErreurAttribut : Attribute
	{
		/// <summary>
		/// One "code : text" line per code that ListCheckData can return.
		/// </summary>
		public readonly string Erreurs;

		public ErreurAttribut(string erreurs)
		{
			Erreurs = erreurs;
		}
	}
}
