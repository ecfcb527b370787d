/*
 * Exercises product export to a PrestaShop shop through SyncProducts, MarkSyncAllProducts and
 * Depublication. A disposable Catalogue writes one fully described model into the local database
 * and registers a site whose configuration points at its PrestaShopShop. Each test then builds a
 * PrestaShopWebService from that site, runs a sync and inspects what the shop holds or which HTTP
 * requests it received. Each Catalogue gets its own random code, so lookups by brand name or
 * barcode find only that test's rows. The Serveur collection keeps these tests from running in
 * parallel with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using StandIns;
using sydaZo.PrestaShop;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Exportation du catalogue vers PrestaShop (SyncProducts et ses exportateurs) : un modèle d'une marque, rangé dans
	/// un rayon, une famille et une sous-famille, d'une collection, avec un thème, une photo et deux tailles.
	/// </summary>
	[Collection("Serveur")]
	public class CataloguePrestaShopTests
	{
		/// <summary>
		/// Owns the shop for one test. Its constructor writes every row needed for one published
		/// colour variant with two sizes. Dispose only disposes the shop, so the database rows
		/// written here stay in place.
		/// </summary>
		private sealed class Catalogue : IDisposable
		{
			public readonly PrestaShopShop Shop = new PrestaShopShop(0, "CLEAPI", "1.6.1.24");
			/// <summary>
			/// Eight hex characters of a fresh GUID, giving a code such as CT3f2a9c1b. It is used
			/// as the model code, as the brand-name suffix and as the barcode prefix.
			/// </summary>
			public readonly string Code = "CT" + Guid.NewGuid().ToString("N").Substring(0, 8);
			/// <summary>
			/// These ids are filled by the constructor and read by Article, Connecte and the tests.
			/// The tests use them to update the model or to match shop records.
			/// </summary>
			public long NoSite, NoMagasin, NoModele, NoCritmod, NoMarque;

			public Catalogue(ContexteMetier ctx)
			{
				// Put returns the id of the created category, which becomes the parent of the home
				// category written next. The shop therefore starts with a two-level category tree.
				string racine = Shop.Put("categories", new Dictionary<string, string> { { "id_parent", "0" }, { "level_depth", "0" }, { "name", "<language id=\"1\">Racine</language>" }, { "active", "1" } });
				Shop.Put("categories", new Dictionary<string, string> { { "id_parent", racine }, { "level_depth", "1" }, { "name", "<language id=\"1\">Accueil</language>" }, { "active", "1" } });

				// The store needs a country row, so one is created first and its id is passed to
				// the magasin insert.
				long pays = Insert(ctx, "INSERT INTO pays (pays, codeiso) VALUES ('France', 'FR') RETURNING no_pays");
				NoMagasin = Insert(ctx, $"INSERT INTO magasin (code_magasin, nom, no_pays) VALUES ('CT', 'Catalogue', {pays}) RETURNING no_magasin");
				// Site type 2 with a PrestaShopXmlConfig that carries the shop URL and language 1.
				// Its options enable category, detailed-information and tag sync, which the first
				// test's feature and tag assertions rely on.
				NoSite = Insert(ctx, $"INSERT INTO si_site (site_type, no_magasin, libelle, params) VALUES (2, {NoMagasin}, 'Catalogue', "
					+ $"'<PrestaShopXmlConfig><URL>{Shop.Url}</URL><APIKey>CLEAPI</APIKey><LangID>1</LangID>"
					+ "<Options>ActivateSmartCategoriesSynchronisation ActivateProductsDetailedInformations ActivateTags</Options></PrestaShopXmlConfig>') RETURNING no_si_site");
				// Publishes the store on the site, which links the stock rows written by Article
				// to this site.
				Insert(ctx, $"INSERT INTO si_magasin (no_magasin, no_si_site, published) VALUES ({NoMagasin}, {NoSite}, 1) RETURNING no_si_magasin");
				// Rows 16384 of niveau2, niveau3 and niveau4 must exist before critmod references
				// them. ON CONFLICT DO NOTHING lets every Catalogue run this statement even when
				// an earlier one already created the rows. RETURNING 0 gives back 0 when a row is
				// inserted, and the fallback is also 0 when the conflict skips it.
				foreach (int rang in new[] { 2, 3, 4 })
					ctx.SqlQueryScalar<int>($"INSERT INTO niveau{rang} (no_niveau{rang}, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING RETURNING 0", 0);
				long niveau1 = Insert(ctx, "INSERT INTO niveau1 (libelle) VALUES ('Bleu') RETURNING no_niveau1");
				NoMarque = Insert(ctx, $"INSERT INTO marque (nom) VALUES ('Marque {Code}') RETURNING no_marque");
				long rayon = Insert(ctx, "INSERT INTO rayon (libelle) VALUES ('Femme') RETURNING no_rayon");
				long famille = Insert(ctx, $"INSERT INTO famille (no_rayon, libelle) VALUES ({rayon}, 'Robes') RETURNING no_famille");
				long sousFamille = Insert(ctx, $"INSERT INTO sous_famille (no_famille, libelle) VALUES ({famille}, 'Robes longues') RETURNING no_sous_famille");
				long collection = Insert(ctx, "INSERT INTO collection (libelle) VALUES ('Été') RETURNING no_collection");
				long theme = Insert(ctx, "INSERT INTO theme (libelle) VALUES ('Nouveautés') RETURNING no_theme");
				long grille = Insert(ctx, "INSERT INTO grille_taille (libelle) VALUES ('Vêtements') RETURNING no_grille_taille");
				long photo = Insert(ctx, "INSERT INTO photo (md5, size, image) VALUES ('m', 70, decode('89504e470d0a1a0a0000000d49484452000000010000000108060000001f15c4890000000d4944415478da63fccfc0500f000485018084a98c210000000049454e44ae426082', 'hex')) RETURNING no_photo");
				// The photo reaches the variant through a sequence holding it at index 1. The
				// first test expects this to produce exactly one product image.
				long sequence = Insert(ctx, "INSERT INTO sequencephoto (nom) VALUES ('Robe') RETURNING no_sequencephoto");
				Insert(ctx, $"INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) VALUES ({sequence}, {photo}, 1) RETURNING no_listesequencephoto");
				NoModele = Insert(ctx, $"INSERT INTO modele (no_sous_famille, no_marque, code_modele, libelle) VALUES ({sousFamille}, {NoMarque}, '{Code}', 'Robe longue') RETURNING no_modele");
				Insert(ctx, $"INSERT INTO thememodele (no_modele, no_theme) VALUES ({NoModele}, {theme}) RETURNING no_thememodele");
				// The variant ties the model to its collection, photo sequence and the four niveau
				// rows, and everything sold is hung on it.
				NoCritmod = Insert(ctx, $"INSERT INTO critmod (no_modele, no_collection, no_sequencephoto, no_niveau1, no_niveau2, no_niveau3, no_niveau4, libelle) VALUES ({NoModele}, {collection}, {sequence}, {niveau1}, 16384, 16384, 16384, 'Bleu') RETURNING no_critmod");
				// published = 1 puts the variant into this site's catalogue, which is what makes
				// SyncProducts export it.
				Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({NoCritmod}, {NoSite}, 1) RETURNING no_si_critmod");
				// Two sizes give the two combinations counted in the first test.
				foreach (string taille in new[] { "S", "M" })
					Article(ctx, grille, taille);
			}

			/// <summary>
			/// Adds one size to the variant: a size label in the given grid, a stock row in the
			/// store (stock 3) and a barcode made of Code and the label, linked through critcode.
			/// For example, label S with code CT1a2b3c4d gives barcode CT1a2b3c4d-S.
			/// </summary>
			public void Article(ContexteMetier ctx, long grille, string libelle)
			{
				long taille = Insert(ctx, $"INSERT INTO libtaille (ordre, libelle, no_grille_taille) VALUES (1, '{libelle}', {grille}) RETURNING no_libtaille");
				Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pa, pva) VALUES ({NoCritmod}, {taille}, {NoMagasin}, 3, 0, 10, 60) RETURNING no_article");
				long code = Insert(ctx, $"INSERT INTO code (code, type) VALUES ('{Code}-{libelle}', 0) RETURNING no_code");
				Insert(ctx, $"INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES ({NoCritmod}, {taille}, {code}) RETURNING no_critcode");
			}

			/// <summary>
			/// Runs an INSERT … RETURNING statement and reads back the single id; 0 is the fallback
			/// value passed to SqlQueryScalar.
			/// </summary>
			public static long Insert(ContexteMetier ctx, string sql)
			{
				return ctx.SqlQueryScalar<long>(sql, 0);
			}

			/// <summary>
			/// Builds a new service each time, reading the site configuration stored under NoSite.
			/// The tests reconnect after changing data or between sync passes.
			/// </summary>
			public PrestaShopWebService Connecte(ContexteMetier ctx)
			{
				return new PrestaShopWebService(ctx, new PrestaShopWebSiteConfiguration(ctx, NoSite));
			}

			public Dictionary<string, string> Produit()
			{
				// Assert.Single fails the test unless the shop holds exactly one product.
				return Assert.Single(Shop.List("products"));
			}

			public void Dispose()
			{
				Shop.Dispose();
			}
		}

		[Fact]
		public void UnPremierEnvoiCreeLeCatalogue()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Catalogue catalogue = new Catalogue(ctx))
			{
				catalogue.Connecte(ctx).SyncProducts();

				var produit = catalogue.Produit();
				// The brand is found by its generated name, which only this Catalogue uses.
				var marque = catalogue.Shop.List("manufacturers").Single(m => m["name"] == "Marque " + catalogue.Code);
				Assert.Equal(marque["id"], produit["id_manufacturer"]);
				// Language 1 matches the LangID in the site configuration. The default category is
				// the sub-family, not the family or the shelf.
				Assert.Equal("Robes longues", catalogue.Shop.Localized("categories", produit["id_category_default"], "name", 1));
				Assert.Equal(2, catalogue.Shop.List("combinations").Count(c => c["id_product"] == produit["id"]));
				Assert.NotEmpty(catalogue.Shop.List("product_features"));
				Assert.NotEmpty(catalogue.Shop.List("tags"));
				Assert.Single(catalogue.Shop.ProductImageIds(produit["id"]));
			}
		}

		/// <summary>
		/// A second sync after a rename and a new size must update the existing product and add
		/// combinations, without re-creating the product, its brand or its categories.
		/// </summary>
		[Fact]
		public void UnSecondEnvoiNeManqueQueCeQuiAChange()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Catalogue catalogue = new Catalogue(ctx))
			{
				catalogue.Connecte(ctx).SyncProducts();
				string produit = catalogue.Produit()["id"];
				ctx.SqlQueryScalar<int>($"UPDATE modele SET libelle = 'Robe longue fleurie' WHERE no_modele = {catalogue.NoModele} RETURNING 0", 0);
				// The third size, L, goes under a new grid. It gets its own article and barcode on
				// the same variant.
				catalogue.Article(ctx, Catalogue.Insert(ctx, "INSERT INTO grille_taille (libelle) VALUES ('Autre') RETURNING no_grille_taille"), "L");

				// Only the second sync's requests are kept, so the later checks see just what that
				// pass wrote.
				catalogue.Shop.ClearRequests();
				catalogue.Connecte(ctx).SyncProducts();

				// Write requests are whatever is neither GET nor HEAD, so PUT, POST and any DELETE
				// are all kept.
				List<string> ecritures = catalogue.Shop.Requests.Where(r => !r.StartsWith("GET") && !r.StartsWith("HEAD")).ToList();
				Assert.Contains(ecritures, r => r.StartsWith("PUT /api/products/" + produit));
				Assert.Contains(ecritures, r => r.StartsWith("POST /api/combinations"));
				Assert.DoesNotContain(ecritures, r => r.StartsWith("POST /api/products") || r.StartsWith("POST /api/manufacturers") || r.StartsWith("POST /api/categories"));
				Assert.Equal("Robe longue fleurie", catalogue.Shop.Localized("products", produit, "name", 1));
				// S and M from the first pass plus L from the second gives 3 combinations on the
				// same product id.
				Assert.Equal(3, catalogue.Shop.List("combinations").Count(c => c["id_product"] == produit));
			}
		}

		/// <summary>
		/// A plain sync leaves shop-side edits to unchanged data in place. MarkSyncAllProducts
		/// makes the next sync send everything again, which overwrites those edits with local
		/// values.
		/// </summary>
		[Fact]
		public void UneResynchronisationRenvoieLesDonnees()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Catalogue catalogue = new Catalogue(ctx))
			{
				catalogue.Connecte(ctx).SyncProducts();
				var marque = catalogue.Shop.List("manufacturers").Single(m => m["name"] == "Marque " + catalogue.Code);
				marque["name"] = "Renommée dans la boutique";
				catalogue.Shop.Put("manufacturers", marque);
				// Nothing changed locally, so this second sync does not send the brand back and
				// the name edited in the shop survives.
				catalogue.Connecte(ctx).SyncProducts();
				Assert.Equal("Renommée dans la boutique", catalogue.Shop.Get("manufacturers", marque["id"])["name"]);

				PrestaShopWebService ws = catalogue.Connecte(ctx);
				// The mark is set on the same service instance that then syncs, and the brand name
				// reverts to the local one.
				ws.MarkSyncAllProducts();
				ws.SyncProducts();
				Assert.Equal("Marque " + catalogue.Code, catalogue.Shop.Get("manufacturers", marque["id"])["name"]);
			}
		}

		[Fact]
		public void UnModeleRetireDuCatalogueEstDepublie()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Catalogue catalogue = new Catalogue(ctx))
			{
				catalogue.Connecte(ctx).SyncProducts();
				Assert.Equal("1", catalogue.Produit()["active"]);

				// Putting the model in quarantine takes it out of the catalogue. Depublication
				// then deactivates the product and removes all of its combinations, while the
				// product itself stays in the shop.
				ctx.SqlQueryScalar<int>($"UPDATE modele SET quarantaine = 1 WHERE no_modele = {catalogue.NoModele} RETURNING 0", 0);
				catalogue.Connecte(ctx).Depublication();
				Assert.Equal("0", catalogue.Produit()["active"]);
				Assert.Empty(catalogue.Shop.List("combinations"));
			}
		}
	}
}
