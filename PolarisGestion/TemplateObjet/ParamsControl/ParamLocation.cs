namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Où le paramètre se règle : la console (ou sa partie avancée), le magasin, l'imprimante du poste.
	/// </summary>
	public enum ParamLocation
	{
		/// <summary>
		/// First member, value 0, so it is the default of an unset ParamLocation.
		/// </summary>
		InConsole,
		InMagasin,
		InAdvancedConsole,
		InImprimante
	}
}
