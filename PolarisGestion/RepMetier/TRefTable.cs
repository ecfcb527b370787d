using System;
using System.Collections.Generic;
using System.Data;

namespace RepMetier
{
	/// <summary>
	/// Description d'une table métier : son nom, sa clé no_&lt;table&gt;, les types de ses colonnes
	/// et les valeurs par défaut d'une nouvelle ligne (EvConstruction).
	/// </summary>
	public class TRefTable
	{
		/// <summary>
		/// Column types, cached by table name for the whole process and shared by every TRefTable.
		/// All access goes through the lock on this dictionary.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, Type>> _Colonnes = new Dictionary<string, Dictionary<string, Type>>();

		public readonly string Table;

		public class EventArgsConstruction : EventArgs
		{
			public readonly TClassTable Parent;

			public EventArgsConstruction(TClassTable parent)
			{
				Parent = parent;
			}
		}

		public delegate void ConstructionEventHandler(object sender, EventArgsConstruction e);

		public event ConstructionEventHandler EvConstruction;

		public TRefTable(string table)
		{
			Table = table;
		}

		public string Cle
		{
			get { return "no_" + Table; }
		}

		internal void Construction(TClassTable ligne)
		{
			// With no handler, a new line keeps whatever values it had before the event.
			if (EvConstruction != null)
				EvConstruction(this, new EventArgsConstruction(ligne));
		}

		/// <summary>
		/// Types .NET des colonnes de la table, lus une fois dans la base.
		/// </summary>
		internal Dictionary<string, Type> Colonnes(IDbConnection connection)
		{
			// The lock also covers the query. Two threads therefore never read the same table
			// together, and never both Add its key (a duplicate key would make Add throw).
			lock (_Colonnes)
			{
				Dictionary<string, Type> colonnes;
				if (!_Colonnes.TryGetValue(Table, out colonnes))
				{
					colonnes = new Dictionary<string, Type>();
					using (IDbCommand command = connection.CreateCommand())
					{
						// LIMIT 0 returns no row, only the column names and their .NET types.
						command.CommandText = "SELECT * FROM " + Table + " LIMIT 0";
						using (IDataReader reader = command.ExecuteReader())
							for (int i = 0; i < reader.FieldCount; i++)
								colonnes.Add(reader.GetName(i), reader.GetFieldType(i));
					}
					// Only cached after a successful read. A failing query leaves no entry, so the
					// next call tries again.
					_Colonnes.Add(Table, colonnes);
				}
				return colonnes;
			}
		}
	}
}
