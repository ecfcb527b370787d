using TemplateObjet;

namespace NetworkLayer.Comm
{
	/// <summary>
	/// Réglages du service, lus depuis le fichier XML donné au démarrage.
	/// </summary>
	public class VNWConfig : SerializableXml<VNWConfig>
	{
		/// <summary>Chaîne de connexion Npgsql à la base Polaris.</summary>
		public string ConnectionString = "";
		/// <summary>Dossier de travail du service (journaux, fichiers échangés).</summary>
		public string ZonePath = "";
		/// <summary>Numéro de ce nœud de réplication.</summary>
		public long NoReplicateur = 1;
		/// <summary>Numéro de licence de cette installation.</summary>
		public string LicenceID = "";
		/// <summary>Adresse du serveur de licences qui accorde la licence au démarrage du service.</summary>
		public string LicenceServer = "";
		/// <summary>Adresse du web service d'étiquettes Colissimo (…/SlsServiceWSRest/2.0/).</summary>
		public string ColissimoServer = "";
		/// <summary>Ce service est le service de réplication principal (TLR).</summary>
		public bool TLR = true;
		/// <summary>Mode isolé (mode école) et mode école des caisses : rien ne part vers l'extérieur.</summary>
		public bool IsolatedMode;
		public bool ModeEcoleCaisse;
		/// <summary>Nom public du service et son port HTTPS, pour les adresses données aux applications.</summary>
		public string Domain = "localhost";
		/// <summary>
		/// Used together with Domain to build the addresses given to applications; 443 is the
		/// standard HTTPS port.
		/// </summary>
		public int SecuredPort = 443;
		/// <summary>Serveur SMTP des e-mails envoyés par le service, et l'adresse d'expédition par défaut.</summary>
		public string SmtpServer = "127.0.0.1";
		public int SmtpPort = 25;
		public string SmtpFrom = "polaris@localhost";
	}
}
