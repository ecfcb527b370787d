using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace RepMetier
{
	/// <summary>
	/// Une ligne d'une table métier, lue et écrite colonne par colonne.
	/// Une colonne NULL ou jamais renseignée se lit null ; seules les colonnes modifiées sont écrites.
	/// </summary>
	public class TClassTable
	{
		public readonly TClassTable Parent;
		public readonly TRefTable RefTable;
		private readonly Dictionary<string, object> _Valeurs = new Dictionary<string, object>();
		private readonly HashSet<string> _Modifiees = new HashSet<string>();
		/// <summary>
		/// Stays true until a load finds a row or an insert returns one.
		/// </summary>
		internal bool Creation = true;

		public TClassTable(TClassTable parent, TRefTable refTable, ContexteCMetier contexte)
		{
			Parent = parent;
			RefTable = refTable;
			// Called once RefTable is set; values it writes are marked modified and so inserted.
			refTable.Construction(this);
		}

		public object this[string colonne]
		{
			get
			{
				object valeur;
				return _Valeurs.TryGetValue(colonne, out valeur) ? valeur : null;
			}
			set
			{
				// Any assignment marks the column modified, even with the same value.
				_Valeurs[colonne] = value;
				_Modifiees.Add(colonne);
			}
		}

		/// <summary>
		/// Donne à la colonne la valeur que la base a déjà (écrite directement par une requête) : elle n'est pas marquée
		/// modifiée, la sauvegarde ne la réécrit pas.
		/// </summary>
		internal void SetValeurEnBase(string colonne, object valeur)
		{
			_Valeurs[colonne] = valeur;
		}

		/// <summary>
		/// Charge la première ligne qui remplit la condition ; sans ligne, la ligne reste à créer.
		/// </summary>
		internal void Load(IDbConnection connection, string condition)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				// Without ORDER BY, which row is taken among several is unspecified.
				command.CommandText = "SELECT * FROM " + RefTable.Table + " WHERE " + condition + " LIMIT 1";
				using (IDataReader reader = command.ExecuteReader())
					if (reader.Read())
						Remplir(reader);
			}
		}

		private void Remplir(IDataReader reader)
		{
			// Replaces the whole row: values set before a Load are lost, and columns the query
			// does not return disappear.
			_Valeurs.Clear();
			for (int i = 0; i < reader.FieldCount; i++)
				_Valeurs[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
			// After a fill nothing is pending, so an unchanged row is not saved again.
			_Modifiees.Clear();
			Creation = false;
		}

		/// <summary>
		/// Insère la ligne (la base lui donne son numéro) ou met à jour ses colonnes modifiées.
		/// </summary>
		internal void Sauvegarde(IDbConnection connection, IDbTransaction transaction)
		{
			// An existing unchanged row sends no query; a new row is always inserted, even empty.
			if (!Creation && _Modifiees.Count == 0)
				return;
			Dictionary<string, Type> types = RefTable.Colonnes(connection);
			List<string> colonnes = _Modifiees.ToList();
			// Computed first, because Remplir below clears _Modifiees.
			bool cleImposee = Creation && _Modifiees.Contains(RefTable.Cle);
			using (IDbCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				for (int i = 0; i < colonnes.Count; i++)
				{
					IDbDataParameter parametre = command.CreateParameter();
					// Parameters p0, p1… follow the order of colonnes, which the SQL text below
					// also uses.
					parametre.ParameterName = "p" + i;
					// A column that RefTable.Colonnes does not list is sent unconverted.
					parametre.Value = ValeurSQL(_Valeurs[colonnes[i]], types.ContainsKey(colonnes[i]) ? types[colonnes[i]] : null);
					command.Parameters.Add(parametre);
				}
				// Nothing set: the base fills every column with its defaults.
				if (Creation && colonnes.Count == 0)
					command.CommandText = "INSERT INTO " + RefTable.Table + " DEFAULT VALUES RETURNING *";
				else if (Creation)
					command.CommandText = "INSERT INTO " + RefTable.Table + " (" + string.Join(", ", colonnes) + ") VALUES ("
						+ string.Join(", ", colonnes.Select((c, i) => "@p" + i)) + ") RETURNING *";
				else
				{
					IDbDataParameter cle = command.CreateParameter();
					cle.ParameterName = "cle";
					// @cle takes the key's current value.
					cle.Value = this[RefTable.Cle];
					command.Parameters.Add(cle);
					command.CommandText = "UPDATE " + RefTable.Table + " SET " + string.Join(", ", colonnes.Select((c, i) => c + " = @p" + i))
						+ " WHERE " + RefTable.Cle + " = @cle RETURNING *";
				}
				// RETURNING * reloads the row: generated number and defaults become readable, and
				// Creation turns false. With no row returned, values and pending columns stay as
				// they were.
				using (IDataReader reader = command.ExecuteReader())
					if (reader.Read())
						Remplir(reader);
			}
			// Only an insert with a number given by the caller moves the sequence.
			if (cleImposee)
				AvanceSequence(connection, transaction);
		}

		/// <summary>
		/// Après l'insertion d'une ligne à numéro imposé, la séquence de la clé repart au-delà du plus grand numéro
		/// (les lignes créées ensuite ne le reprennent pas).
		/// </summary>
		private void AvanceSequence(IDbConnection connection, IDbTransaction transaction)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				// setval to the largest number: with MAX = 500, the next generated number is 501.
				// The table has just received a row, so MAX is not NULL.
				command.CommandText = string.Format("SELECT setval(pg_get_serial_sequence('{0}', '{1}'), (SELECT MAX({1}) FROM {0}))", RefTable.Table, RefTable.Cle);
				command.ExecuteScalar();
			}
		}

		/// <summary>
		/// La valeur convertie au type de sa colonne (un "1" pour une colonne entière, une énumération en nombre).
		/// </summary>
		internal static object ValeurSQL(object valeur, Type type)
		{
			if (valeur == null)
				return DBNull.Value;
			// No known type, or already of that type: sent as is.
			if (type == null || type.IsInstanceOfType(valeur))
				return valeur;
			// An enum goes through its number before the conversion to the column type.
			if (valeur is Enum)
				valeur = Convert.ToInt64(valeur);
			// Invariant culture: "1" becomes 1 for an integer column; text that does not convert
			// throws.
			return Convert.ChangeType(valeur, type, CultureInfo.InvariantCulture);
		}
	}
}
