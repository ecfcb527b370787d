using System;
using RepGestionBase;
using RepGestionBase.Replication;
using StandIns;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Réplication vers un site GARVAREN (garvarenPushToServer du service), avec la boutique remplaçante.
	/// </summary>
	[Collection("Serveur")]
	public class GarvarenPushTests
	{
		private const string AuthId = "0123456789abcdef-site-test";

		private sealed class Site : IDisposable
		{
			public readonly GarvarenShop Shop = new GarvarenShop(0, AuthId, "");
			public long NoSite, NoModele, NoArticle, NoMembre;

			public Site(ContexteMetier ctx)
			{
				long pays = Insert(ctx, "INSERT INTO pays (pays, codeiso) VALUES ('France', 'FR') RETURNING no_pays");
				long monnaie = Insert(ctx, "INSERT INTO monnaies (symbole) VALUES ('€') RETURNING no_monnaies");
				long magasin = Insert(ctx, $"INSERT INTO magasin (code_magasin, nom, no_pays, no_monnaies) VALUES ('WEB', 'Boutique web', {pays}, {monnaie}) RETURNING no_magasin");
				NoSite = Insert(ctx, "INSERT INTO si_site (main_domain_name, auth_id, site_type, garvaren_sync, no_magasin, stock_method, stock_differe, libelle, closed, flags) "
					+ $"VALUES ('127.0.0.1:{Shop.Port}', '{AuthId}', 1, 0, {magasin}, 2, 0, 'Boutique test', 0, 0) RETURNING no_si_site");
				Insert(ctx, $"INSERT INTO si_magasin (no_magasin, no_si_site, published) VALUES ({magasin}, {NoSite}, 1) RETURNING no_si_magasin");
				NoModele = Insert(ctx, "INSERT INTO modele (code_modele, libelle) VALUES ('CHEM01', 'Chemise lin') RETURNING no_modele");
				long critmod = Insert(ctx, $"INSERT INTO critmod (no_modele, libelle) VALUES ({NoModele}, 'Blanc') RETURNING no_critmod");
				Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({critmod}, {NoSite}, 1) RETURNING no_si_critmod");
				long taille = Insert(ctx, "INSERT INTO libtaille (ordre, libelle) VALUES (1, 'M') RETURNING no_libtaille");
				NoArticle = Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pva) VALUES ({critmod}, {taille}, {magasin}, 5, 0, 49.90) RETURNING no_article");
				NoMembre = Insert(ctx, "INSERT INTO membre (mail, nom, prenom, motdepasse) VALUES ('claire@exemple.fr', 'Martin', 'Claire', 'x') RETURNING no_membre");
			}

			public void Dispose()
			{
				using (ContexteReplicateur ctx = Base.Contexte())
					ctx.SendToReplicateur(new RepJob(new InstructionQuarantaine("si_site", NoSite.ToString(), RepCommon.TypeQuarantaine.Enable)));
				Shop.Dispose();
			}
		}

		private static long Insert(ContexteMetier ctx, string sql)
		{
			return ctx.SqlQueryScalar<long>(sql, 0);
		}

		private static string Champ(GarvarenShop shop, string table, long cle, string champ)
		{
			var records = shop.Records(table);
			return records.ContainsKey(cle.ToString()) ? records[cle.ToString()][champ] : null;
		}

		[Fact]
		public void PousseLeCatalogueLeStockEtLesClientsPuisLeursChangements()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Site site = new Site(ctx))
			{
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				Assert.True(Base.Attend(() => Champ(site.Shop, "client", site.NoMembre, "mail") != null, 120));
				Assert.Equal("Chemise lin", Champ(site.Shop, "modele", site.NoModele, "libelle"));
				Assert.Equal("5", Champ(site.Shop, "artmag", site.NoArticle, "stock"));
				Assert.Equal("claire@exemple.fr", Champ(site.Shop, "client", site.NoMembre, "mail"));

				// un changement fait par le réplicateur est poussé à son tour
				ctx.SendToReplicateur(new RepJob(new InstructionUpdate("article", new[] { new Field("stock", "3") }, site.NoArticle.ToString())));
				Assert.True(Base.Attend(() => Champ(site.Shop, "artmag", site.NoArticle, "stock") == "3", 120));
			}
		}

		[Fact]
		public void ResynchroniseToutLeSite()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Site site = new Site(ctx))
			{
				ctx.SqlQueryScalar<int>($"UPDATE si_site SET garvaren_sync = 10 WHERE no_si_site = {site.NoSite} RETURNING 0", 0);
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				Assert.True(Base.Attend(() => System.Linq.Enumerable.Contains(site.Shop.Actions, "finishFullPush"), 120));
				Assert.Equal(new[] { "prepareFullPush:0", "finishFullPush" }, site.Shop.Actions);
				Assert.Equal("Chemise lin", Champ(site.Shop, "modele", site.NoModele, "libelle"));
				Assert.True(Base.Attend(() => ctx.SqlQueryScalar<int>($"SELECT garvaren_sync FROM si_site WHERE no_si_site = {site.NoSite}", -1) == 0));
			}
		}

		[Fact]
		public void SertLesEnregistrementsDemandesParLeSite()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Site site = new Site(ctx))
			{
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				Assert.True(Base.Attend(() => Champ(site.Shop, "client", site.NoMembre, "nom") == "Martin", 120));

				// un client changé sans que la réplication en soit avertie n'est envoyé que parce que le site
				// le demande (réponse KOK) au prochain envoi, ici celui d'un modèle changé
				ctx.SqlQueryScalar<int>($"UPDATE membre SET nom = 'Durand' WHERE no_membre = {site.NoMembre} RETURNING 0", 0);
				site.Shop.Request("client", site.NoMembre);
				ctx.SendToReplicateur(new RepJob(new InstructionUpdate("modele", new[] { new Field("libelle", "Chemise lin bleue") }, site.NoModele.ToString())));
				Assert.True(Base.Attend(() => Champ(site.Shop, "modele", site.NoModele, "libelle") == "Chemise lin bleue", 120));
				Assert.Equal("Durand", Champ(site.Shop, "client", site.NoMembre, "nom"));
			}
		}
	}
}
