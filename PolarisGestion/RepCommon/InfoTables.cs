namespace RepCommon
{
	/// <summary>
	/// Tables du schéma que calcule un ISchemaHandler.
	/// </summary>
	public class InfoTables
	{
	}
}
