using InfosReaders;
using RepGestionSQL;
using sydaZo.GestionCdes.Enums;
using TemplateObjet;

namespace sydaZo.GestionCdes
{
	/// <summary>
	/// La configuration d'un site internet (si_site) que lisent ses commandes : son magasin, son profil préparateur, ses options.
	/// </summary>
	public class ConfigSiteInternet
	{
		public readonly string NoSite;
		/// <summary>Profil à qui sont confiées les commandes du site (si_site.no_profil) ; null s'il n'y en a pas.</summary>
		public readonly string No_Profil_Preparateur;
		/// <summary>Magasin du site : ses commandes en viennent ; null si le site n'en a pas.</summary>
		public readonly InfosMagasin Magasin;
		public readonly FlagsConfigSite Flags;

		private ConfigSiteInternet(string noSite, string noProfil, InfosMagasin magasin, FlagsConfigSite flags)
		{
			NoSite = noSite;
			No_Profil_Preparateur = noProfil;
			Magasin = magasin;
			Flags = flags;
		}

		/// <summary>
		/// La configuration du site de ce numéro ; null s'il n'existe pas.
		/// </summary>
		public static ConfigSiteInternet CreateFromNo(ProgressTraitment traitment, Pool pool, string noSite)
		{
			long no;
			// A non-numeric number gives null, as a missing site does.
			if (!long.TryParse(noSite, out no))
				return null;
			ConfigSiteInternet site = null;
			// The LEFT JOINs keep a site that has no magasin or no monnaie. Their columns then
			// read null.
			new SQLDirectReader(pool, "SELECT s.no_si_site, s.no_profil, s.flags, m.no_magasin, m.no_pays, mo.no_monnaies, mo.code_int FROM si_site AS s LEFT JOIN magasin AS m ON (m.no_magasin = s.no_magasin) LEFT JOIN monnaies AS mo ON (mo.no_monnaies = m.no_monnaies) WHERE s.no_si_site = " + no)
				.OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
				{
					// Only the first row is read, since no_si_site names a single site.
					if (result.DataReader.Read())
					{
						string noMagasin = result.DataReader.GetString(3);
						// A monnaie is built only when its row exists, that is, when no_monnaies
						// is not null.
						InfosMonnaie monnaie = result.DataReader.GetString(5) == null ? null : new InfosMonnaie(result.DataReader.GetString(6));
						site = new ConfigSiteInternet(result.DataReader.GetString(0), result.DataReader.GetString(1),
							noMagasin == null ? null : new InfosMagasin(noMagasin, result.DataReader.GetString(4), monnaie),
							(FlagsConfigSite)result.DataReader.GetInt32(2));
					}
				}).Execute(traitment);
			return site;
		}
	}
}
