using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Un client tel qu'il est lu (membre), en lecture seule ; ses textes vides valent "" (jamais null).
	/// </summary>
	public class InfosClient
	{
		public readonly string NoMembre;
		public readonly string Nom;
		public readonly string Prenom;
		/// <summary>Téléphone portable (membre.tel1).</summary>
		public readonly string Tel1;
		/// <summary>Téléphone fixe (membre.tel2).</summary>
		public readonly string Tel2;
		public readonly string Email;

		private InfosClient(DataVega ligne)
		{
			NoMembre = ligne.GetString(0);
			Nom = ligne.GetString(1) ?? "";
			Prenom = ligne.GetString(2) ?? "";
			Tel1 = ligne.GetString(3) ?? "";
			Tel2 = ligne.GetString(4) ?? "";
			Email = ligne.GetString(5) ?? "";
		}

		/// <summary>
		/// Le client de ce numéro ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static InfosClient CreateFromNo(ProgressTraitment traitment, Pool pool, string noMembre)
		{
			long no;
			// A non-numeric number returns null without a query; only the parsed long goes into
			// the SQL.
			if (!long.TryParse(noMembre, out no))
				return null;
			InfosClient client = null;
			new SQLDirectReader(pool, "SELECT m.no_membre, m.nom, m.prenom, m.tel1, m.tel2, m.mail FROM membre AS m WHERE m.quarantaine = 0 AND m.no_membre = " + no).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				// At most one row is read; no row leaves the result null.
				if (result.DataReader.Read())
					client = new InfosClient(result.DataReader);
			}).Execute(traitment);
			return client;
		}
	}
}
