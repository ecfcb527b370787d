using System;
using System.Data;
using System.Globalization;
using logger;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
	/// <summary>
	/// Contexte des objets métier : la connexion à la base, le journal, le cache et le nœud de réplication.
	/// </summary>
	public class ContexteMetier : IDisposable
	{
		public readonly IDbConnection SqlConnection;
		public readonly ULog Logs;
		public readonly UCacheStore CacheStore;
		public readonly long NoReplicateur;
		public readonly ProgressTraitment ProgressTraitment;

		public ContexteMetier(IDbConnection sqlConnection, ULog logs, UCacheStore cacheStore, long noReplicateur, ProgressTraitment progressTraitment)
		{
			SqlConnection = sqlConnection;
			Logs = logs;
			CacheStore = cacheStore;
			NoReplicateur = noReplicateur;
			ProgressTraitment = progressTraitment;
		}

		/// <summary>
		/// Première colonne de la première ligne, convertie en T ; defaut si la requête ne rend rien ou NULL.
		/// </summary>
		public T SqlQueryScalar<T>(string sql, T defaut)
		{
			using (IDbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				object valeur = command.ExecuteScalar();
				if (valeur == null || valeur is DBNull)
					return defaut;
				return (T)Convert.ChangeType(valeur, typeof(T), CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Exécute la requête et appelle parLigne pour chacune de ses lignes.
		/// </summary>
		public void SQLReader(string sql, Action<SQLReaderResult> parLigne)
		{
			using (IDbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				using (DataVega reader = new DataVega(command.ExecuteReader()))
				{
					SQLReaderResult result = new SQLReaderResult(reader);
					while (reader.Read())
						parLigne(result);
				}
			}
		}

		public virtual void Dispose()
		{
			SqlConnection.Dispose();
		}
	}
}
