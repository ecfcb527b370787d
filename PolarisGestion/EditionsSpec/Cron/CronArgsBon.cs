using System;
using ralrifen_GestionStock.Metier.Mouvement;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Les arguments de la tâche des bons de mouvements de stock : le type des bons, la période, la variante du format
	/// (BON_CR_TYPE&lt;type&gt;_&lt;Variante&gt;) et le dossier où écrire les documents.
	/// </summary>
	public class CronArgsBon : SerializableXml<CronArgsBon>
	{
		/// <summary>
		/// Aucun is rejected at run time; the enum's integer value goes into the format name and
		/// the SQL filter.
		/// </summary>
		public MetierMvt.TypeRealMvt Type = MetierMvt.TypeRealMvt.Commande;
		/// <summary>Premier et dernier jour de la période ; sans eux, la veille de l'exécution.</summary>
		public DateTime? DateDeb;
		public DateTime? DateFin;
		/// <summary>
		/// Zero or negative is read as 1.
		/// </summary>
		public int Variante = 1;
		public string Dossier = "";
	}
}
