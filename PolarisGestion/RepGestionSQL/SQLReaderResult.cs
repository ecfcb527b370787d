using RepCommon;

namespace RepGestionSQL
{
	/// <summary>
	/// Résultat d'une requête : le lecteur tolérant (DataVega) sur ses lignes.
	/// </summary>
	public class SQLReaderResult
	{
		/// <summary>
		/// Set once by the constructor; this class only carries the reader.
		/// </summary>
		public readonly DataVega DataReader;

		public SQLReaderResult(DataVega dataReader)
		{
			DataReader = dataReader;
		}
	}
}
