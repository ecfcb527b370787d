using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Une adresse telle qu'elle est lue (adresses), en lecture seule ; ses textes vides valent "" (jamais null).
	/// </summary>
	public class InfosAdresse
	{
		/// <summary>Les colonnes que lit Lire, dans l'ordre.</summary>
		private const string Colonnes = "a.no_adresses, a.adresse1, a.adresse2, a.adresse3, a.code_postal, a.ville, a.raisonsociale, a.tel1, a.no_pays";

		public readonly string NoAdresse;
		public readonly string Adresse1;
		public readonly string Adresse2;
		public readonly string Adresse3;
		public readonly string CodePostal;
		public readonly string Ville;
		public readonly string RaisonSociale;
		public readonly string Telephone;
		public readonly InfosPays Pays;

		private InfosAdresse(DataVega ligne)
		{
			NoAdresse = ligne.GetString(0);
			Adresse1 = ligne.GetString(1) ?? "";
			Adresse2 = ligne.GetString(2) ?? "";
			Adresse3 = ligne.GetString(3) ?? "";
			CodePostal = ligne.GetString(4) ?? "";
			Ville = ligne.GetString(5) ?? "";
			RaisonSociale = ligne.GetString(6) ?? "";
			Telephone = ligne.GetString(7) ?? "";
			// Pays is always set; its NoPays is null when the address has no country.
			Pays = new InfosPays(ligne.GetString(8));
		}

		/// <summary>
		/// L'adresse de ce numéro ; null si elle n'existe pas ou a été supprimée.
		/// </summary>
		public static InfosAdresse CreateFromNo(ProgressTraitment traitment, Pool pool, string noAdresse)
		{
			long no;
			// A non-numeric number returns null without a query; only the parsed long goes into
			// the SQL.
			if (!long.TryParse(noAdresse, out no))
				return null;
			return Lire(traitment, pool, "SELECT " + Colonnes + " FROM adresses AS a WHERE a.quarantaine = 0 AND a.no_adresses = " + no);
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
			// Matches the member's own addresses and the main address of the member's family; {0}
			// is used twice.
			string sql = string.Format("SELECT " + Colonnes + " FROM adresses AS a WHERE a.quarantaine = 0 AND (a.no_membre = {0} OR a.no_adresses = (SELECT f.no_adresses FROM membre AS m JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) WHERE m.no_membre = {0}))", no);
			if (!string.IsNullOrEmpty(libelle))
				sql += string.Format(" AND lower(a.libelle) = lower('{0}')", StringSQL.AddSlash(libelle));
			// The lowest number wins, e.g. addresses 12 and 7 with the label give 7.
			return Lire(traitment, pool, sql + " ORDER BY a.no_adresses LIMIT 1");
		}

		private static InfosAdresse Lire(ProgressTraitment traitment, Pool pool, string sql)
		{
			InfosAdresse adresse = null;
			new SQLDirectReader(pool, sql).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				// Only the first row is read; no row leaves the result null.
				if (result.DataReader.Read())
					adresse = new InfosAdresse(result.DataReader);
			}).Execute(traitment);
			return adresse;
		}
	}
}
