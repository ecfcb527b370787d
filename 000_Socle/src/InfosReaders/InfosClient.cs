using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Un client tel qu'il est lu (membre), en lecture seule.
	/// </summary>
	public class InfosClient
	{
		public readonly string NoMembre;

		private InfosClient(string noMembre)
		{
			NoMembre = noMembre;
		}

		/// <summary>
		/// Le client de ce numéro ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static InfosClient CreateFromNo(ProgressTraitment traitment, Pool pool, string noMembre)
		{
			long no;
			if (!long.TryParse(noMembre, out no))
				return null;
			InfosClient client = null;
			new SQLDirectReader(pool, "SELECT m.no_membre FROM membre AS m WHERE m.quarantaine = 0 AND m.no_membre = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				if (result.DataReader.Read())
					client = new InfosClient(result.DataReader.GetString(0));
			}).Execute(traitment);
			return client;
		}
	}
}
