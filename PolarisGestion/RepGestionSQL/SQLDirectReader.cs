using System.Data;
using System.Linq;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
	/// <summary>
	/// Requête exécutée sur une connexion : le gestionnaire reçoit le résultat entier et lit ses lignes (Read).
	/// </summary>
	public class SQLDirectReader
	{
		public delegate void DataTraitmentEventHandler(SQLDirectReader reader, SQLReaderResult result);

		private readonly IDbConnection _Connection;
		private readonly Pool _Pool;
		private readonly string _Sql;
		private ProgressTraitment _Traitment;

		public event DataTraitmentEventHandler DatasTraitment;

		public SQLDirectReader(IDbConnection connection, string sql)
		{
			_Connection = connection;
			_Sql = sql;
		}

		/// <summary>
		/// Requête exécutée sur une connexion prise au pool le temps de l'exécution.
		/// </summary>
		public SQLDirectReader(Pool pool, string sql)
		{
			_Pool = pool;
			_Sql = sql;
		}

		public SQLDirectReader OnData(DataTraitmentEventHandler handler)
		{
			DatasTraitment += handler;
			return this;
		}

		public void Execute(ProgressTraitment traitment)
		{
			Executer(traitment, _Connection, _Pool);
		}

		/// <summary>
		/// Exécute la requête avec ce que donnent les arguments : le traitement (ProgressTraitment) qui peut l'annuler,
		/// la connexion (IDbConnection) ou le pool (Pool) où l'exécuter à la place des siens ; les autres sont ignorés.
		/// </summary>
		public void Execute(params object[] arguments)
		{
			// A null array counts as no arguments.
			arguments = arguments ?? new object[0];
			IDbConnection connection = arguments.OfType<IDbConnection>().FirstOrDefault();
			Pool pool = arguments.OfType<Pool>().FirstOrDefault();
			// The reader's own connection and pool are used only when the arguments give neither.
			// When both are given, the connection wins.
			if (connection == null && pool == null)
			{
				connection = _Connection;
				pool = _Pool;
			}
			Executer(arguments.OfType<ProgressTraitment>().FirstOrDefault(), connection, pool);
		}

		/// <summary>
		/// Lève CancelException si le traitement de l'exécution en cours a été annulé.
		/// </summary>
		public void CancelCheck()
		{
			if (_Traitment != null)
				_Traitment.CancelCheck();
		}

		private void Executer(ProgressTraitment traitment, IDbConnection connection, Pool pool)
		{
			// Kept so the handler can call CancelCheck while reading. A traitment already
			// cancelled throws before any connection is taken.
			_Traitment = traitment;
			CancelCheck();
			// A connection is taken from the pool only when none is given. It goes back in the
			// finally even if the query or the handler throws; a given connection is left open.
			IDbConnection prise = connection == null ? pool.GetConnection(traitment) : null;
			try
			{
				using (IDbCommand command = (connection ?? prise).CreateCommand())
				{
					command.CommandText = _Sql;
					// The handler runs while the reader is still open. With no handler, the query
					// still runs.
					using (DataVega reader = new DataVega(command.ExecuteReader()))
						if (DatasTraitment != null)
							DatasTraitment(this, new SQLReaderResult(reader));
				}
			}
			finally
			{
				if (prise != null)
					pool.Delock(prise);
			}
		}
	}
}
