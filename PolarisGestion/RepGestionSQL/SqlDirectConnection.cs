using System.Data;

namespace RepGestionSQL
{
	/// <summary>
	/// Une connexion déjà prise au pool, que des lectures partagent au lieu d'en prendre une autre.
	/// </summary>
	public class SqlDirectConnection
	{
		/// <summary>
		/// The pool this connection was taken from, kept next to the connection.
		/// </summary>
		public readonly Pool Pool;
		public readonly IDbConnection Connection;

		public SqlDirectConnection(Pool pool, IDbConnection connection)
		{
			Pool = pool;
			Connection = connection;
		}
	}
}
