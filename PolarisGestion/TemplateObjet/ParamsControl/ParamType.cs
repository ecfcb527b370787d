namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Le type de la valeur d'un paramètre.
	/// </summary>
	public enum ParamType
	{
		/// <summary>
		/// BOOL is value 0, the default of an unset ParamType.
		/// </summary>
		BOOL,
		TEXT,
		INTEGER,
		FONT
	}
}
