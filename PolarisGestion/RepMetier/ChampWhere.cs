namespace RepMetier
{
	/// <summary>
	/// Condition SQL qui choisit la ligne d'une table d'un objet métier à charger.
	/// </summary>
	public class ChampWhere
	{
		public readonly string Table;
		/// <summary>
		/// SQL text placed after WHERE as is; callers build and escape it.
		/// </summary>
		public readonly string Condition;

		public ChampWhere(string table, string condition)
		{
			Table = table;
			Condition = condition;
		}
	}
}
