using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Une taille telle qu'elle est lue (libtaille), en lecture seule.
	/// </summary>
	public class InfosTaille
	{
		public readonly string NoLibTaille;

		private InfosTaille(string noLibTaille)
		{
			NoLibTaille = noLibTaille;
		}

		/// <summary>
		/// La taille de ce numéro ; null si elle n'existe pas ou a été supprimée.
		/// </summary>
		public static InfosTaille CreateFromNo(ProgressTraitment traitment, Pool pool, string noLibTaille)
		{
			long no;
			// A number that does not parse as a long returns null without a query; only the parsed
			// value goes into the SQL text.
			if (!long.TryParse(noLibTaille, out no))
				return null;
			InfosTaille taille = null;
			new SQLDirectReader(pool, "SELECT t.no_libtaille FROM libtaille AS t WHERE t.quarantaine = 0 AND t.no_libtaille = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				// Only the first row is read; quarantine = 0 makes a deleted size come back as
				// null.
				if (result.DataReader.Read())
					taille = new InfosTaille(result.DataReader.GetString(0));
			}).Execute(traitment);
			return taille;
		}
	}
}
