using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Les arguments de la tâche d'exportation des photos des modèles : le dossier où écrire les photos.
	/// </summary>
	public class CronArgsExportPhotosModele : SerializableXml<CronArgsExportPhotosModele>
	{
		/// <summary>
		/// Must not be blank, or the task throws before exporting.
		/// </summary>
		public string Dossier = "";
	}
}
