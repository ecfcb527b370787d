using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Une adresse telle qu'elle est lue (adresses), en lecture seule.
	/// </summary>
	public class InfosAdresse
	{
		public readonly string NoAdresse;

		private InfosAdresse(string noAdresse)
		{
			NoAdresse = noAdresse;
		}

		/// <summary>
		/// L'adresse de ce numéro ; null si elle n'existe pas ou a été supprimée.
		/// </summary>
		public static InfosAdresse CreateFromNo(ProgressTraitment traitment, Pool pool, string noAdresse)
		{
			long no;
			if (!long.TryParse(noAdresse, out no))
				return null;
			return Lire(traitment, pool, "SELECT a.no_adresses FROM adresses AS a WHERE a.quarantaine = 0 AND a.no_adresses = " + no);
		}

		/// <summary>
		/// La première adresse (plus petit numéro) du client ou de sa famille (adresse principale) qui porte ce libellé,
		/// sans tenir compte des majuscules ; sans libellé, sa première adresse. Null s'il n'y en a pas.
		/// </summary>
		public static InfosAdresse CreateFromFirstMembreLibelle(ProgressTraitment traitment, Pool pool, string noMembre, string libelle)
		{
			long no;
			if (!long.TryParse(noMembre, out no))
				return null;
			string sql = string.Format("SELECT a.no_adresses FROM adresses AS a WHERE a.quarantaine = 0 AND (a.no_membre = {0} OR a.no_adresses = (SELECT f.no_adresses FROM membre AS m JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) WHERE m.no_membre = {0}))", no);
			if (!string.IsNullOrEmpty(libelle))
				sql += string.Format(" AND lower(a.libelle) = lower('{0}')", StringSQL.AddSlash(libelle));
			return Lire(traitment, pool, sql + " ORDER BY a.no_adresses LIMIT 1");
		}

		private static InfosAdresse Lire(ProgressTraitment traitment, Pool pool, string sql)
		{
			InfosAdresse adresse = null;
			new SQLDirectReader(pool, sql).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				if (result.DataReader.Read())
					adresse = new InfosAdresse(result.DataReader.GetString(0));
			}).Execute(traitment);
			return adresse;
		}
	}
}
