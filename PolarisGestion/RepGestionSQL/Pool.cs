using System.Data;
using Npgsql;
using TemplateObjet;

namespace RepGestionSQL
{
	/// <summary>
	/// Connexions à la base PostgreSQL ; Npgsql garde les connexions rendues pour les suivantes.
	/// </summary>
	public class Pool
	{
		private readonly string _ConnectionString;

		public Pool(string connectionString)
		{
			_ConnectionString = connectionString;
		}

		/// <summary>
		/// Une connexion ouverte, à rendre par Delock.
		/// </summary>
		public IDbConnection GetConnection(ProgressTraitment traitment)
		{
			// A new connection on each call; Npgsql reuses the physical connections behind the
			// same connection string.
			NpgsqlConnection connection = new NpgsqlConnection(_ConnectionString);
			connection.Open();
			return connection;
		}

		public void Delock(IDbConnection connection)
		{
			// Dispose hands the connection back to Npgsql's pool.
			connection.Dispose();
		}
	}
}
