using NetworkLayer.Comm;

namespace IOLicence
{
	/// <summary>
	/// La licence de l'installation : son numéro, lu dans les réglages du service. Le serveur de licences refuse
	/// toute demande : la licence n'accorde ni option ni droit.
	/// </summary>
	public class Licence
	{
		public readonly string LicenceID;

		public Licence(VNWConfig config)
		{
			LicenceID = config != null ? config.LicenceID ?? "" : "";
		}
	}
}
