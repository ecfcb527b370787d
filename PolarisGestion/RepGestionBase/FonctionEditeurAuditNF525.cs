using System.ComponentModel;

namespace RepGestionBase
{
	/// <summary>
	/// Fonctions de l'éditeur tracées au journal des événements NF525 (ULogNF525.AuditFonctionEditeur) ; la valeur d'un
	/// membre est le code de son événement, sa description en est le libellé.
	/// </summary>
	public enum FonctionEditeurAuditNF525
	{
		/// <summary>Édition d'un document sans valeur fiscale (ticket sans prix, ticket cadeau).</summary>
		[Description("Édition d'un document sans valeur fiscale")]
		ValeurBryFiscalSaisie = 190
	}
}
