using System.Collections.Generic;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Colonne et valeur d'une instruction de réplication.
	/// </summary>
	public class Field
	{
		public readonly string Name;
		public readonly object Value;

		/// <summary>
		/// Only these two constructors exist, so Value is always a string or a long.
		/// </summary>
		public Field(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public Field(string name, long value)
		{
			Name = name;
			Value = value;
		}
	}

	public class Fields : List<Field>
	{
	}
}
