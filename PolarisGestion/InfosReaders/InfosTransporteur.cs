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
		/// <summary>Réglages de son web service d'expédition (si_transporteur.webservice_params : XML de TransportIntegrationParams) ; null s'il n'en a pas.</summary>
		public readonly string WebserviceParams;

		private InfosTransporteur(string noTransporteur, string webserviceParams)
		{
			NoTransporteur = noTransporteur;
			WebserviceParams = webserviceParams;
		}

		/// <summary>
		/// Le transporteur de ce numéro ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static InfosTransporteur CreateFromNo(ProgressTraitment traitment, Pool pool, string noTransporteur)
		{
			long no;
			// A number that does not parse as a long returns null without a query; only the parsed
			// value goes into the SQL text.
			if (!long.TryParse(noTransporteur, out no))
				return null;
			InfosTransporteur transporteur = null;
			// Runs on the pool it is given, unlike InfosProfil, which reuses a connection the
			// caller already holds.
			new SQLDirectReader(pool, "SELECT t.no_si_transporteur, t.webservice_params FROM si_transporteur AS t WHERE t.quarantaine = 0 AND t.no_si_transporteur = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				// Column 0 is the number and column 1 the web service settings; only the first row
				// is kept.
				if (result.DataReader.Read())
					transporteur = new InfosTransporteur(result.DataReader.GetString(0), result.DataReader.GetString(1));
			}).Execute(traitment);
			return transporteur;
		}
	}
}
