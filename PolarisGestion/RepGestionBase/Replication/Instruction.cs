using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RepMetier;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Modification d'une table, transmise au réplicateur ; sur ce nœud, il l'applique à la base locale.
	/// </summary>
	public abstract class Instruction
	{
		public readonly string Table;

		protected Instruction(string table)
		{
			Table = table;
		}

		/// <summary>
		/// Applique l'instruction ; un numéro donné à une nouvelle ligne va dans retours.
		/// </summary>
		internal abstract void Applique(IDbConnection connection, NoReturns retours);

		/// <summary>
		/// Commande de la requête, ses paramètres @p0… convertis au type de leurs colonnes.
		/// </summary>
		protected IDbCommand Commande(IDbConnection connection, string sql, IEnumerable<Field> champs)
		{
			// Parameters are numbered in the order of champs (@p0 first), which Affectations must
			// follow. A field not found among the columns is converted with a null type.
			Dictionary<string, Type> types = new TRefTable(Table).Colonnes(connection);
			IDbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			int i = 0;
			foreach (Field champ in champs)
			{
				IDbDataParameter parametre = command.CreateParameter();
				parametre.ParameterName = "p" + i++;
				parametre.Value = TClassTable.ValeurSQL(champ.Value, types.ContainsKey(champ.Name) ? types[champ.Name] : null);
				command.Parameters.Add(parametre);
			}
			return command;
		}

		protected static string Affectations(IEnumerable<Field> champs, string separateur)
		{
			// i is the position in the sequence, so it matches Commande when the same fields come
			// first in the same order.
			return string.Join(separateur, champs.Select((c, i) => c.Name + " = @p" + i));
		}
	}

	public class Instructions : List<Instruction>
	{
	}

	/// <summary>
	/// Mise à jour de colonnes de la ligne de clé no_&lt;table&gt; = cle.
	/// </summary>
	public class InstructionUpdate : Instruction
	{
		private readonly Field[] _Champs;
		private readonly string _Cle;

		/// <summary>
		/// Ne pas répliquer vers les magasins : la modification ne concerne que le serveur (point de reprise d'un pont).
		/// Ce nœud unique n'a pas de magasins à qui la transmettre : elle y est appliquée comme les autres.
		/// </summary>
		public bool DNRAM { get; set; }

		public InstructionUpdate(string table, Field[] champs, string cle)
			: base(table)
		{
			_Champs = champs;
			_Cle = cle;
		}

		internal override void Applique(IDbConnection connection, NoReturns retours)
		{
			// The key goes last: with 3 fields they are @p0 to @p2 and the key is @p3.
			List<Field> champs = new List<Field>(_Champs) { new Field("no_" + Table, _Cle) };
			using (IDbCommand command = Commande(connection, "UPDATE " + Table + " SET " + Affectations(_Champs, ", ")
				+ " WHERE no_" + Table + " = @p" + _Champs.Length, champs))
				command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Mise à jour de colonnes de toutes les lignes qui remplissent une condition SQL.
	/// </summary>
	public class InstructionUpdateWithCondition : Instruction
	{
		private readonly Field[] _Champs;
		private readonly string _Condition;

		public InstructionUpdateWithCondition(string table, Field[] champs, string condition)
			: base(table)
		{
			// A blank condition is refused, so this update never runs without a WHERE.
			if (string.IsNullOrWhiteSpace(condition))
				throw new ArgumentException("Une mise à jour avec condition doit avoir une condition", "condition");
			_Champs = champs;
			_Condition = condition;
		}

		internal override void Applique(IDbConnection connection, NoReturns retours)
		{
			// The condition is raw SQL text; only the field values are parameters.
			using (IDbCommand command = Commande(connection, "UPDATE " + Table + " SET " + Affectations(_Champs, ", ") + " WHERE " + _Condition, _Champs))
				command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Insertion d'une ligne, changée en mise à jour quand la ligne existe : celle de sa clé no_&lt;table&gt; si elle
	/// est donnée, sinon celle qui a les mêmes numéros (colonnes no_*).
	/// </summary>
	public class InstInsToUpdate : Instruction
	{
		private readonly Fields _Champs;

		public InstInsToUpdate(string table, Fields champs)
			: base(table)
		{
			_Champs = champs;
		}

		internal override void Applique(IDbConnection connection, NoReturns retours)
		{
			// If no_<table> is given it is the only key. Otherwise every no_* field is a key:
			// no_article and no_magasin give WHERE no_article = … AND no_magasin = ….
			Func<Field, bool> estCle = _Champs.Any(c => c.Name == "no_" + Table) ? (Func<Field, bool>)(c => c.Name == "no_" + Table) : c => c.Name.StartsWith("no_");
			List<Field> cles = _Champs.Where(estCle).ToList();
			List<Field> valeurs = _Champs.Where(c => !estCle(c)).ToList();
			int modifiees = 0;
			// Keys are numbered after the values, matching valeurs.Concat(cles). With no value
			// column, existence is counted instead.
			if (valeurs.Count > 0)
				using (IDbCommand command = Commande(connection, "UPDATE " + Table + " SET " + Affectations(valeurs, ", ") + " WHERE "
					+ string.Join(" AND ", cles.Select((c, i) => c.Name + " = @p" + (valeurs.Count + i))), valeurs.Concat(cles)))
					modifiees = command.ExecuteNonQuery();
			else
				using (IDbCommand command = Commande(connection, "SELECT COUNT(*) FROM " + Table + " WHERE "
					+ string.Join(" AND ", cles.Select((c, i) => c.Name + " = @p" + i)), cles))
					modifiees = Convert.ToInt32(command.ExecuteScalar());
			// PostgreSQL counts matched rows, so an update that changes nothing still prevents the
			// insert. The insert takes every field, and its no_<table> goes into retours.
			if (modifiees == 0)
				using (IDbCommand command = Commande(connection, "INSERT INTO " + Table + " (" + string.Join(", ", _Champs.Select(c => c.Name)) + ") VALUES ("
					+ string.Join(", ", _Champs.Select((c, i) => "@p" + i)) + ") RETURNING no_" + Table, _Champs))
					retours.Add(Table, Convert.ToString(command.ExecuteScalar()));
		}
	}

	/// <summary>
	/// Met la ligne de clé no_&lt;table&gt; = cle en quarantaine (suppression logique), ou l'en sort.
	/// </summary>
	public class InstructionQuarantaine : Instruction
	{
		private readonly string _Cle;
		private readonly RepCommon.TypeQuarantaine _Type;

		public InstructionQuarantaine(string table, string cle, RepCommon.TypeQuarantaine type)
			: base(table)
		{
			_Cle = cle;
			_Type = type;
		}

		internal override void Applique(IDbConnection connection, NoReturns retours)
		{
			// Enable gives 1; any other type gives 0.
			Field quarantaine = new Field("quarantaine", _Type == RepCommon.TypeQuarantaine.Enable ? 1 : 0);
			using (IDbCommand command = Commande(connection, "UPDATE " + Table + " SET quarantaine = @p0 WHERE no_" + Table + " = @p1",
				new[] { quarantaine, new Field("no_" + Table, _Cle) }))
				command.ExecuteNonQuery();
		}
	}
}
