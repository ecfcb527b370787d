using System;
using RepGestionBase;
using RepGestionBase.Replication;
using StandIns;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Un site GARVAREN des tests : la boutique remplaçante, sa ligne si_site, son magasin, un modèle taxé
	/// publié en une taille avec son article, et un client. Le site est mis en quarantaine à la fin.
	/// </summary>
	public sealed class BoutiqueGarvaren : IDisposable
	{
		private const string AuthId = "0123456789abcdef-site-test";

		/// <summary>
		/// Port 0 takes a free port; its actual number is then written into main_domain_name.
		/// </summary>
		public readonly GarvarenShop Shop = new GarvarenShop(0, AuthId, "");
		public long NoSite, NoMagasin, NoModele, NoCritmod, NoTaille, NoArticle, NoMembre;

		public BoutiqueGarvaren(ContexteMetier ctx)
		{
			long pays = Insert(ctx, "INSERT INTO pays (pays, codeiso) VALUES ('France', 'FR') RETURNING no_pays");
			long monnaie = Insert(ctx, "INSERT INTO monnaies (symbole) VALUES ('€') RETURNING no_monnaies");
			NoMagasin = Insert(ctx, $"INSERT INTO magasin (code_magasin, nom, no_pays, no_monnaies) VALUES ('WEB', 'Boutique web', {pays}, {monnaie}) RETURNING no_magasin");
			NoSite = Insert(ctx, "INSERT INTO si_site (main_domain_name, auth_id, site_type, garvaren_sync, no_magasin, stock_method, stock_differe, libelle, closed, flags) "
				+ $"VALUES ('127.0.0.1:{Shop.Port}', '{AuthId}', 1, 0, {NoMagasin}, 2, 0, 'Boutique test', 0, 0) RETURNING no_si_site");
			Insert(ctx, $"INSERT INTO si_magasin (no_magasin, no_si_site, published) VALUES ({NoMagasin}, {NoSite}, 1) RETURNING no_si_magasin");
			long taxe = Insert(ctx, $"INSERT INTO taxe (no_groupe_taxe, no_pays, ordre) VALUES (1, {pays}, 1) RETURNING no_taxe");
			Insert(ctx, $"INSERT INTO tauxtaxe (no_taxe, taux, date) VALUES ({taxe}, 0.20, '2000-01-01') RETURNING no_tauxtaxe");
			NoModele = Insert(ctx, "INSERT INTO modele (code_modele, libelle, no_groupe_taxe) VALUES ('CHEM01', 'Chemise lin', 1) RETURNING no_modele");
			NoCritmod = Insert(ctx, $"INSERT INTO critmod (no_modele, libelle) VALUES ({NoModele}, 'Blanc') RETURNING no_critmod");
			Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({NoCritmod}, {NoSite}, 1) RETURNING no_si_critmod");
			NoTaille = Insert(ctx, "INSERT INTO libtaille (ordre, libelle) VALUES (1, 'M') RETURNING no_libtaille");
			// The article is created with 5 in stock and a price of 49.90.
			NoArticle = Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pva) VALUES ({NoCritmod}, {NoTaille}, {NoMagasin}, 5, 0, 49.90) RETURNING no_article");
			NoMembre = Insert(ctx, "INSERT INTO membre (mail, nom, prenom, motdepasse) VALUES ('claire@exemple.fr', 'Martin', 'Claire', 'x') RETURNING no_membre");
		}

		public static long Insert(ContexteMetier ctx, string sql)
		{
			// Every caller's SQL ends in RETURNING, so the scalar read here is the new row's key.
			return ctx.SqlQueryScalar<long>(sql, 0);
		}

		public static string Champ(GarvarenShop shop, string table, long cle, string champ)
		{
			var records = shop.Records(table);
			return records.ContainsKey(cle.ToString()) ? records[cle.ToString()][champ] : null;
		}

		public void Dispose()
		{
			// The quarantine goes through a replication context, so this needs the test database
			// reachable.
			using (ContexteReplicateur ctx = Base.Contexte())
				ctx.SendToReplicateur(new RepJob(new InstructionQuarantaine("si_site", NoSite.ToString(), RepCommon.TypeQuarantaine.Enable)));
			Shop.Dispose();
		}
	}
}
