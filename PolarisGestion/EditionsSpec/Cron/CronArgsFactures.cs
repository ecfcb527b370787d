using System;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Les arguments de la tâche d'édition des factures : la période, la variante du format (FACTURE_DETAIL&lt;pays&gt;_&lt;Variante&gt;)
	/// et le dossier où écrire les documents.
	/// </summary>
	public class CronArgsFactures : SerializableXml<CronArgsFactures>
	{
		/// <summary>Premier et dernier jour de la période ; sans eux, la veille de l'exécution.</summary>
		public DateTime? DateDeb;
		public DateTime? DateFin;
		/// <summary>
		/// Zero or negative falls back to 1, e.g. 0 gives FACTURE_DETAIL&lt;pays&gt;_1.
		/// </summary>
		public int Variante = 1;
		public string Dossier = "";
	}
}
