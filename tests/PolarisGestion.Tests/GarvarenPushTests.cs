/*
 * Exercises replication to a GARVAREN site through the server's push. Each test builds a
 * BoutiqueGarvaren fixture on a replicator context, starts the shared server and invalidates the
 * GARVAREN configuration. It then polls the fixture's shop until the expected records show up.
 * Rows the server must see are inserted before the server starts. The Serveur collection keeps
 * these tests from running in parallel with other classes of that collection.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Réplication vers un site GARVAREN (garvarenPushToServer du service), avec la boutique remplaçante.
	/// </summary>
	[Collection("Serveur")]
	public class GarvarenPushTests
	{
		[Fact]
		public void PousseLeCatalogueLeStockEtLesClientsPuisLeursChangements()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				// A carrier and then a shipping fee grid attached to it; the grid number is kept
				// both to check the first push and to quarantine the grid later.
				long transporteur = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_transporteur (no_si_site, nom) VALUES ({site.NoSite}, 'Colissimo') RETURNING no_si_transporteur");
				long grille = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_grille_fports (no_si_transporteur, typepalier) VALUES ({transporteur}, 1) RETURNING no_si_grille_fports");
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				// Attend polls the condition up to the given limit and returns false on timeout,
				// so the Assert fails instead of hanging; the grid gets its own wait rather than
				// relying on the client one.
				Assert.True(Base.Attend(() => BoutiqueGarvaren.Champ(site.Shop, "client", site.NoMembre, "mail") != null, 300));
				Assert.True(Base.Attend(() => BoutiqueGarvaren.Champ(site.Shop, "grilleports", grille, "typepalier") == "1", 300));
				// Once the waits above succeed, these fields are read once without polling.
				Assert.Equal("Chemise lin", BoutiqueGarvaren.Champ(site.Shop, "modele", site.NoModele, "libelle"));
				Assert.Equal("5", BoutiqueGarvaren.Champ(site.Shop, "artmag", site.NoArticle, "stock"));
				Assert.Equal("claire@exemple.fr", BoutiqueGarvaren.Champ(site.Shop, "client", site.NoMembre, "mail"));

				// un changement fait par le réplicateur est poussé à son tour
				ctx.SendToReplicateur(new RepJob(new InstructionUpdate("article", new[] { new Field("stock", "3") }, site.NoArticle.ToString())));
				Assert.True(Base.Attend(() => BoutiqueGarvaren.Champ(site.Shop, "artmag", site.NoArticle, "stock") == "3", 300));

				// une grille de frais de port supprimée l'est aussi sur le site, même si son transporteur reste
				ctx.SendToReplicateur(new RepJob(new InstructionQuarantaine("si_grille_fports", grille.ToString(), RepCommon.TypeQuarantaine.Enable)));
				Assert.True(Base.Attend(() => !site.Shop.Records("grilleports").ContainsKey(grille.ToString()), 120));
			}
		}

		[Fact]
		public void ResynchroniseToutLeSite()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				// A nonzero garvaren_sync is what this test uses to get a full push, and the last
				// wait expects the column back at 0; RETURNING 0 lets the update run through
				// SqlQueryScalar.
				ctx.SqlQueryScalar<int>($"UPDATE si_site SET garvaren_sync = 10 WHERE no_si_site = {site.NoSite} RETURNING 0", 0);
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				Assert.True(Base.Attend(() => System.Linq.Enumerable.Contains(site.Shop.Actions, "finishFullPush"), 300));
				// Exactly these two actions and in this order: the full push opens with argument 0
				// and closes once, with nothing else recorded.
				Assert.Equal(new[] { "prepareFullPush:0", "finishFullPush" }, site.Shop.Actions);
				Assert.Equal("Chemise lin", BoutiqueGarvaren.Champ(site.Shop, "modele", site.NoModele, "libelle"));
				// No limit is given here, so Attend uses its default.
				Assert.True(Base.Attend(() => ctx.SqlQueryScalar<int>($"SELECT garvaren_sync FROM si_site WHERE no_si_site = {site.NoSite}", -1) == 0));
			}
		}

		[Fact]
		public void SertLesEnregistrementsDemandesParLeSite()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				Base.DemarreServeur();
				Base.Daemon.Garvaren.InvalidateConfig();
				Assert.True(Base.Attend(() => BoutiqueGarvaren.Champ(site.Shop, "client", site.NoMembre, "nom") == "Martin", 300));

				// un client changé sans que la réplication en soit avertie n'est envoyé que parce que le site
				// le demande (réponse KOK) au prochain envoi, ici celui d'un modèle changé
				ctx.SqlQueryScalar<int>($"UPDATE membre SET nom = 'Durand' WHERE no_membre = {site.NoMembre} RETURNING 0", 0);
				site.Shop.Request("client", site.NoMembre);
				// This modele change triggers the next send, and the reply to it carries the
				// pending client request.
				ctx.SendToReplicateur(new RepJob(new InstructionUpdate("modele", new[] { new Field("libelle", "Chemise lin bleue") }, site.NoModele.ToString())));
				Assert.True(Base.Attend(() => BoutiqueGarvaren.Champ(site.Shop, "modele", site.NoModele, "libelle") == "Chemise lin bleue", 300));
				Assert.Equal("Durand", BoutiqueGarvaren.Champ(site.Shop, "client", site.NoMembre, "nom"));
			}
		}
	}
}
