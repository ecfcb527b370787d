using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Un profil (utilisateur) tel qu'il est lu (profil), en lecture seule.
	/// </summary>
	public class InfosProfil
	{
		public readonly string NoProfil;

		private InfosProfil(string noProfil)
		{
			NoProfil = noProfil;
		}

		/// <summary>
		/// Le profil de ce numéro, lu sur la connexion déjà prise ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static InfosProfil CreateFromNo(ProgressTraitment traitment, SqlDirectConnection connexion, string noProfil)
		{
			long no;
			// A number that does not parse as a long returns null without a query; only the parsed
			// value goes into the SQL text.
			if (!long.TryParse(noProfil, out no))
				return null;
			InfosProfil profil = null;
			// Runs on the connection the caller already holds (connexion.Connection), not on a
			// fresh one from the pool.
			new SQLDirectReader(connexion.Pool, "SELECT p.no_profil FROM profil AS p WHERE p.quarantaine = 0 AND p.no_profil = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				if (result.DataReader.Read())
					profil = new InfosProfil(result.DataReader.GetString(0));
			}).Execute(traitment, connexion.Connection);
			return profil;
		}
	}
}
