namespace IOLicence
{
	/// <summary>
	/// Droits que la licence accorde : les fonctions du produit soumises à licence (LoadResources.CSTRights les nomme
	/// pour les plug-ins), lus dans la licence accordée par le serveur de licences (Rights).
	/// </summary>
	public enum CSTRights
	{
		/// <summary>
		/// Keep these values fixed: the licence JSON may give rights as numbers.
		/// </summary>
		BALANCE_COMPTABLE = 1,
		MODELE_ECRAN = 2,
		FACTURE_CLIENT = 3
	}
}
