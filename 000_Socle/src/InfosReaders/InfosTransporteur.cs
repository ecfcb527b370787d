using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Un transporteur d'un site tel qu'il est lu (si_transporteur), en lecture seule.
	/// </summary>
	public class InfosTransporteur
	{
		public readonly string NoTransporteur;

		private InfosTransporteur(string noTransporteur)
		{
			NoTransporteur = noTransporteur;
		}

		/// <summary>
		/// Le transporteur de ce numéro ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static InfosTransporteur CreateFromNo(ProgressTraitment traitment, Pool pool, string noTransporteur)
		{
			long no;
			if (!long.TryParse(noTransporteur, out no))
				return null;
			InfosTransporteur transporteur = null;
			new SQLDirectReader(pool, "SELECT t.no_si_transporteur FROM si_transporteur AS t WHERE t.quarantaine = 0 AND t.no_si_transporteur = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				if (result.DataReader.Read())
					transporteur = new InfosTransporteur(result.DataReader.GetString(0));
			}).Execute(traitment);
			return transporteur;
		}
	}
}
