using System.Collections.Generic;
using System.Data;
using System.Linq;
using TemplateObjet;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Travail de réplication : des instructions appliquées ensemble.
	/// </summary>
	public class RepJob
	{
		public readonly Instructions Instructions = new Instructions();

		public RepJob()
		{
		}

		public RepJob(Instruction instruction)
		{
			Instructions.Add(instruction);
		}
	}

	/// <summary>
	/// Numéros donnés par le réplicateur aux lignes créées, par table.
	/// </summary>
	public class NoReturns
	{
		private readonly Dictionary<string, List<string>> _Numeros = new Dictionary<string, List<string>>();

		internal void Add(string table, string numero)
		{
			if (!_Numeros.ContainsKey(table))
				_Numeros.Add(table, new List<string>());
			_Numeros[table].Add(numero);
		}

		/// <summary>
		/// Le numéro de la (première) ligne créée dans la table, null s'il n'y en a pas.
		/// </summary>
		public string ReturnNo_Interne(string table)
		{
			List<string> numeros;
			// With several rows created in a table, the first added is returned.
			return _Numeros.TryGetValue(table, out numeros) ? numeros[0] : null;
		}
	}

	/// <summary>
	/// Ce dont une opération a besoin autour d'elle : les caches à prévenir des tables modifiées.
	/// </summary>
	public class RepEnvironment
	{
		public readonly UCacheStore CacheStore;

		public RepEnvironment(UCacheStore cacheStore)
		{
			CacheStore = cacheStore;
		}
	}

	/// <summary>
	/// Exécution d'un travail de réplication sur la base de ce nœud, en une transaction.
	/// </summary>
	public class Operation
	{
		private readonly RepJob _Job;

		public Operation(RepJob job)
		{
			_Job = job;
		}

		public NoReturns TraitementOperation(ProgressTraitment traitment, RepEnvironment environment, IDbConnection connection)
		{
			NoReturns retours = new NoReturns();
			// A cancellation, checked before each instruction, or any failing instruction leaves
			// the transaction uncommitted, and disposing it rolls back the whole job.
			using (IDbTransaction transaction = connection.BeginTransaction())
			{
				foreach (Instruction instruction in _Job.Instructions)
				{
					traitment.CancelCheck();
					instruction.Applique(connection, retours);
				}
				transaction.Commit();
			}
			// Caches hear of each table once, and only after the commit.
			foreach (string table in _Job.Instructions.Select(i => i.Table).Distinct())
				environment.CacheStore.TableChanged(table);
			return retours;
		}
	}
}
