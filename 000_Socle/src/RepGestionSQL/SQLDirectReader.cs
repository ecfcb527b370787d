using System.Data;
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
		private readonly string _Sql;

		public event DataTraitmentEventHandler DatasTraitment;

		public SQLDirectReader(IDbConnection connection, string sql)
		{
			_Connection = connection;
			_Sql = sql;
		}

		public SQLDirectReader OnData(DataTraitmentEventHandler handler)
		{
			DatasTraitment += handler;
			return this;
		}

		public void Execute(ProgressTraitment traitment)
		{
			using (IDbCommand command = _Connection.CreateCommand())
			{
				command.CommandText = _Sql;
				using (DataVega reader = new DataVega(command.ExecuteReader()))
					if (DatasTraitment != null)
						DatasTraitment(this, new SQLReaderResult(reader));
			}
		}
	}
}
