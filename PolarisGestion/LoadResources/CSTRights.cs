namespace LoadResources
{
	/// <summary>
	/// Les droits de licence que demandent les entrées des plug-ins (PlugIns.PluginCronTache).
	/// </summary>
	public static class CSTRights
	{
		/// <summary>Balance comptable (balance clients).</summary>
		public const IOLicence.CSTRights BALANCE_COMPTABLE = IOLicence.CSTRights.BALANCE_COMPTABLE;
		/// <summary>Fiche modèle (dont ses photos).</summary>
		public const IOLicence.CSTRights MODELE_ECRAN = IOLicence.CSTRights.MODELE_ECRAN;
		/// <summary>Factures clients.</summary>
		public const IOLicence.CSTRights FACTURE_CLIENT = IOLicence.CSTRights.FACTURE_CLIENT;
	}
}
