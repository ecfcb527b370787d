/*
 * Integration tests for the PrestaShop bridge. Each test builds a Boutique, which seeds a
 * PrestaShopShop with its base categories and country and writes the matching site, store, tax,
 * model, article, barcode and member rows into the database. The test then gets a
 * PrestaShopWebService through Connecte and calls its sync methods. Results are checked on both
 * sides, by reading shop resources through Shop.List, Get and Localized and by querying the
 * database. A test calls Connecte again when it needs a second, separate pass or has changed site
 * parameters, because each call builds a new service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using StandIns;
using sydaZo.PrestaShop;
using sydaZo.PrestaShop.Sync;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Le pont PrestaShop par le web service (PrestaShopWebService), avec la boutique remplaçante : un site PrestaShop
	/// avec son magasin, un modèle en une taille avec ses codes, son stock et son prix, et un client avec son adresse.
	/// </summary>
	[Collection("Serveur")]
	public class PrestaShopTests
	{
		/// <summary>
		/// Holds one shop and the database rows that point at it. The No* fields keep the generated
		/// keys so tests can target the site, store, colour, article and member it seeded.
		/// </summary>
		private sealed class Boutique : IDisposable
		{
			public readonly PrestaShopShop Shop;
			/// <summary>
			/// PS plus eight random hex characters. This keeps the model code, the barcode {Code}-M
			/// and the member mail distinct between tests that share one database. The barcode is
			/// also what order lines refer to in ImporteLesCommandes.
			/// </summary>
			public readonly string Code = "PS" + Guid.NewGuid().ToString("N").Substring(0, 8);
			public long NoSite, NoMagasin, NoCritmod, NoModele, NoArticle, NoMembre;

			public Boutique(ContexteMetier ctx, string version = "1.6.1.24")
			{
				// Shop id 0, API key CLEAPI and the version the bridge checks. The same key is
				// written into the site parameters below.
				Shop = new PrestaShopShop(0, "CLEAPI", version);
				// The root category's id, returned by Put, becomes the parent of the home
				// category, giving a two-level tree with depths 0 and 1.
				string racine = Shop.Put("categories", new Dictionary<string, string> { { "id_parent", "0" }, { "level_depth", "0" }, { "name", "<language id=\"1\">Racine</language>" }, { "active", "1" } });
				Shop.Put("categories", new Dictionary<string, string> { { "id_parent", racine }, { "level_depth", "1" }, { "name", "<language id=\"1\">Accueil</language>" }, { "active", "1" } });
				Shop.Put("countries", new Dictionary<string, string> { { "iso_code", "FR" } });

				long pays = BoutiqueGarvaren.Insert(ctx, "INSERT INTO pays (pays, codeiso) VALUES ('France', 'FR') RETURNING no_pays");
				long magasin = NoMagasin = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO magasin (code_magasin, nom, no_pays) VALUES ('PS', 'Boutique PrestaShop', {pays}) RETURNING no_magasin");
				// Tax group 1 for France at a 20% rate, valid over a range that covers the test
				// run. With it, a selling price of 60 tax included maps to 50 excluding tax, as
				// ExporteLeCatalogue checks.
				long taxe = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO taxe (no_groupe_taxe, no_pays, ordre) VALUES (1, {pays}, 1) RETURNING no_taxe");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO tauxtaxe (no_taxe, taux, date_debut, date_fin) VALUES ({taxe}, 0.20, '2000-01-01', '2100-01-01') RETURNING no_tauxtaxe");
				// Site type 2 with its XML config: the shop URL, the API key, language 1, and a
				// mapping of local tax group 1 to PrestaShop group 1.
				NoSite = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_site (site_type, no_magasin, libelle, params) VALUES (2, {magasin}, 'Boutique PrestaShop', "
					+ $"'<PrestaShopXmlConfig><URL>{Shop.Url}</URL><APIKey>CLEAPI</APIKey><LangID>1</LangID>"
					+ "<GroupesTaxes><GroupeTaxe><NoGroupeTaxe>1</NoGroupeTaxe><IdPrestaShop>1</IdPrestaShop></GroupeTaxe></GroupesTaxes></PrestaShopXmlConfig>') RETURNING no_si_site");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_magasin (no_magasin, no_si_site, published) VALUES ({magasin}, {NoSite}, 1) RETURNING no_si_magasin");
				NoModele = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO modele (code_modele, libelle, no_groupe_taxe) VALUES ('{Code}', 'Robe longue', 1) RETURNING no_modele");
				long critmod = NoCritmod = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO critmod (no_modele, libelle) VALUES ({NoModele}, 'Bleu') RETURNING no_critmod");
				// Publishes the colour on the site; DepublieCeQuiNEstPlusVendu later clears this
				// flag.
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({critmod}, {NoSite}, 1) RETURNING no_si_critmod");
				long taille = BoutiqueGarvaren.Insert(ctx, "INSERT INTO libtaille (ordre, libelle) VALUES (1, 'M') RETURNING no_libtaille");
				// One article in size M with stock 5, buying price 10 and selling price 60. The
				// sync tests read back the stock of 5 and the price derived from 60.
				NoArticle = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pa, pva) VALUES ({critmod}, {taille}, {magasin}, 5, 0, 10, 60) RETURNING no_article");
				// Barcode {Code}-M of type 0, tied to the colour and size through critcode.
				long code = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO code (code, type) VALUES ('{Code}-M', 0) RETURNING no_code");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES ({critmod}, {taille}, {code}) RETURNING no_critcode");
				// A member whose mail comes from Code, with a Paris address; SynchroniseLesClients
				// expects both to reach the shop.
				NoMembre = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO membre (mail, nom, prenom) VALUES ('{Code.ToLower()}@exemple.fr', 'Martin', 'Alice') RETURNING no_membre");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO adresses (no_membre, libelle, adresse1, code_postal, ville, no_pays) VALUES ({NoMembre}, 'Maison', '1 rue des Lilas', '75001', 'Paris', {pays}) RETURNING no_adresses");
			}

			/// <summary>
			/// Builds a new service and site configuration from NoSite on every call, so a later
			/// call can follow parameters changed in si_site, as in ImporteLesCommandes.
			/// </summary>
			public PrestaShopWebService Connecte(ContexteMetier ctx)
			{
				return new PrestaShopWebService(ctx, new PrestaShopWebSiteConfiguration(ctx, NoSite));
			}

			public void Dispose()
			{
				Shop.Dispose();
			}
		}

		[Fact]
		public void SeConnecteEtRefuseUneBoutiqueTropAncienne()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				using (Boutique boutique = new Boutique(ctx))
				{
					// Connecting alone is expected to leave, in the shop, a supplier whose values
					// contain Polaris.
					boutique.Connecte(ctx);
					Assert.Contains(boutique.Shop.List("suppliers"), s => s.Values.Any(v => v.Contains("Polaris")));
				}
				using (Boutique ancienne = new Boutique(ctx, "1.5.0.0"))
					Assert.ThrowsAny<Exception>(() => ancienne.Connecte(ctx));
			}
		}

		[Fact]
		public void ExporteLeCatalogueEtPousseLeStockEtLePrix()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				PrestaShopWebService ws = boutique.Connecte(ctx);
				ws.SyncProducts();
				ws.SyncStocks();

				var produit = Assert.Single(boutique.Shop.List("products"));
				Assert.Equal("Robe longue", boutique.Shop.Localized("products", produit["id"], "name", 1));
				// The price is stored excluding tax: 60 / 1.20 = 50. It is parsed with the
				// invariant culture so the dot decimal reads the same under any locale.
				Assert.Equal(50m, decimal.Parse(produit["price"], System.Globalization.CultureInfo.InvariantCulture));
				// The stock entry for the exported product carries the article's stock of 5.
				Assert.Contains(boutique.Shop.List("stock_availables"), s => s["id_product"] == produit["id"] && s["quantity"] == "5");

				// un second passage ne double rien
				boutique.Connecte(ctx).SyncProducts();
				// A fresh service still leaves one product, so the second export matched the
				// existing one.
				Assert.Single(boutique.Shop.List("products"));
			}
		}

		[Fact]
		public void SynchroniseLesClientsDansLesDeuxSens()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				string mail = "web-" + boutique.Code.ToLower() + "@exemple.fr";
				// A customer created directly in the shop and unknown to the database, for the
				// pull direction.
				boutique.Shop.Put("customers", new Dictionary<string, string> { { "email", mail }, { "firstname", "Paul" }, { "lastname", "Durand" }, { "active", "1" }, { "id_gender", "1" }, { "newsletter", "0" } });

				boutique.Connecte(ctx).SyncClients();

				// Push: the local member Martin and the Paris address appear in the shop. Pull:
				// the shop customer Durand is now a membre row found by mail.
				Assert.Contains(boutique.Shop.List("customers"), c => c["email"] == boutique.Code.ToLower() + "@exemple.fr" && c["lastname"] == "Martin");
				Assert.Contains(boutique.Shop.List("addresses"), a => a["city"] == "Paris");
				Assert.Equal("Durand", ctx.SqlQueryScalar<string>($"SELECT nom FROM membre WHERE mail = '{mail}'", null));
			}
		}

		[Fact]
		public void PousseLesPromotions()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// A promotion header flagged for internet, applied to the store from yesterday to
				// ten days ahead so that it is active today. It sets a rate p1 of 0.2 on the
				// article.
				long entete = BoutiqueGarvaren.Insert(ctx, "INSERT INTO soldeentete (libelle, promotion, code, internet, ndemarque) VALUES ('Printemps', 1, '', true, 1) RETURNING no_soldeentete");
				long solde = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO soldemagasin (no_soldeentete, no_magasin, date1, date_fin) VALUES ({entete}, {boutique.NoMagasin}, CURRENT_DATE - 1, CURRENT_DATE + 10) RETURNING no_soldemagasin");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO soldeprix (no_article, no_soldemagasin, p1) VALUES ({boutique.NoArticle}, {solde}, 0.2) RETURNING no_soldeprix");
				PrestaShopWebService ws = boutique.Connecte(ctx);
				ws.SyncProducts();
				ws.SyncPromos();

				// The percentage reduction must sit on the exported product, with the 0.2 rate
				// passed through unchanged.
				var produit = Assert.Single(boutique.Shop.List("products"));
				var prix = Assert.Single(boutique.Shop.List("specific_prices"));
				Assert.Equal(produit["id"], prix["id_product"]);
				Assert.Equal("percentage", prix["reduction_type"]);
				Assert.Equal(0.2m, decimal.Parse(prix["reduction"], System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		[Fact]
		public void DepublieCeQuiNEstPlusVendu()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				PrestaShopWebService ws = boutique.Connecte(ctx);
				ws.SyncProducts();
				Assert.Equal("1", Assert.Single(boutique.Shop.List("products"))["active"]);

				// Unpublishes the colour on the site. RETURNING 0 gives the scalar call a value to
				// read.
				ctx.SqlQueryScalar<int>($"UPDATE si_critmod SET published = 0 WHERE no_critmod = {boutique.NoCritmod} RETURNING 0", 0);
				boutique.Connecte(ctx).Depublication();
				// The product is still there, now with active 0, so unpublishing deactivates it
				// rather than deleting it.
				Assert.Equal("0", Assert.Single(boutique.Shop.List("products"))["active"]);
			}
		}

		[Fact]
		public void RetrouveLesProduitsEtRepartDeZeroQuandOnLeDemande()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				PrestaShopWebService ws = boutique.Connecte(ctx);
				ws.SyncProducts();
				ws.SyncStocks();
				string produit = Assert.Single(boutique.Shop.List("products"))["id"];

				// An entry seeded with only the article number must receive, through Map, the
				// PrestaShop id of the product already exported.
				MapPSProducts carte = new MapPSProducts();
				carte.Add(new MapPSProductItem(boutique.NoArticle));
				ws.Map(carte);
				Assert.Equal(produit, carte[boutique.NoArticle].PS_ProductID);

				// un stock changé dans la boutique n'est renvoyé qu'une fois la resynchronisation demandée
				var stock = boutique.Shop.List("stock_availables").Single(s => s["id_product"] == produit);
				stock["quantity"] = "0";
				boutique.Shop.Put("stock_availables", stock);
				boutique.Connecte(ctx).SyncStocks();
				// A plain SyncStocks leaves the shop's 0 in place.
				Assert.Equal("0", boutique.Shop.Get("stock_availables", stock["id"])["quantity"]);

				ws = boutique.Connecte(ctx);
				// On a fresh service, MarkResyncAllStocks makes the next SyncStocks send stock 5
				// again, overwriting the shop value.
				ws.MarkResyncAllStocks();
				ws.SyncStocks();
				Assert.Equal("5", boutique.Shop.Get("stock_availables", stock["id"])["quantity"]);
			}
		}

		[Fact]
		public void ImporteLesCommandesEnVentesUneSeuleFois()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				long reglement = BoutiqueGarvaren.Insert(ctx, "INSERT INTO reglement (type_reg) VALUES (1) RETURNING no_reglement");
				// Registers a payment mode named Carte bancaire, which the order's payment field
				// matches. It is inserted by replacing the closing tag, so the rest of the params
				// stays as it was.
				ctx.SqlQueryScalar<int>($"UPDATE si_site SET params = replace(params, '</PrestaShopXmlConfig>', '<Reglements><Reglement><Nom>Carte bancaire</Nom><NoReglement>{reglement}</NoReglement></Reglement></Reglements></PrestaShopXmlConfig>') WHERE no_si_site = {boutique.NoSite} RETURNING 0", 0);
				// une commande déjà là quand le pont démarre fixe le point de départ de l'importation : elle n'est pas importée
				string avant = DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss");
				// A two-hour-old valid order with no payment and no lines.
				string ancienne = boutique.Shop.Put("orders", new Dictionary<string, string> { { "id_customer", "0" }, { "current_state", "2" }, { "date_add", avant }, { "date_upd", avant }, { "valid", "1" } });
				boutique.Connecte(ctx).ImportSales();

				// Five minutes ago, later than the first order, so this order falls after the
				// starting point.
				string maintenant = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
				string commande = boutique.Shop.Put("orders", new Dictionary<string, string> { { "id_customer", "0" }, { "current_state", "2" }, { "payment", "Carte bancaire" }, { "date_add", maintenant }, { "date_upd", maintenant },
					{ "invoice_date", maintenant }, { "total_paid", "60.000000" }, { "total_shipping", "0.000000" }, { "total_wrapping", "0.000000" }, { "total_discounts", "0.000000" }, { "carrier_tax_rate", "20.000" }, { "valid", "1" } });
				// The line refers to the barcode {Code}-M, which ties it to NoArticle; 50
				// excluding tax, 60 including.
				boutique.Shop.Put("order_details", new Dictionary<string, string> { { "id_order", commande }, { "product_supplier_reference", boutique.Code + "-M" }, { "product_ean13", "" }, { "product_quantity", "1" },
					{ "product_price", "50.000000" }, { "total_price_tax_incl", "60.000000" }, { "reduction_amount", "0.000000" }, { "reduction_percent", "0.00" } });
				boutique.Shop.Put("order_histories", new Dictionary<string, string> { { "id_order", commande }, { "id_order_state", "2" }, { "date_add", maintenant } });

				// Two imports in a row; the count of 1 below shows the second one adds no
				// duplicate sale.
				boutique.Connecte(ctx).ImportSales();
				boutique.Connecte(ctx).ImportSales();

				string libelle = $"Commande PrestaShop {boutique.NoSite} n°{commande}";
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM ligvte WHERE libelle = '{libelle}'", -1));
				Assert.Equal(0, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM ligvte WHERE libelle = 'Commande PrestaShop {boutique.NoSite} n°{ancienne}'", -1));
				// The sale detail carries the article found through the barcode, with quantity 1.
				Assert.Equal($"{boutique.NoArticle}|1", ctx.SqlQueryScalar<string>($"SELECT d.no_article || '|' || d.qte::int FROM detvte d JOIN ligvte l USING (no_ligvte) WHERE l.libelle = '{libelle}' AND d.no_article IS NOT NULL", null));
			}
		}

		[Fact]
		public void RenvoieToutLeCatalogueQuandOnLePlanifie()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				boutique.Connecte(ctx).SyncProducts();
				var produit = Assert.Single(boutique.Shop.List("products"));
				produit["name"] = "<language id=\"1\">Renommé dans la boutique</language>";
				boutique.Shop.Put("products", produit);

				// A rename made in the shop survives a plain SyncProducts.
				boutique.Connecte(ctx).SyncProducts();
				Assert.Equal("Renommé dans la boutique", boutique.Shop.Localized("products", produit["id"], "name", 1));

				PrestaShopWebService ws = boutique.Connecte(ctx);
				// PlanResyncAll makes the next SyncProducts rewrite the name from the model while
				// updating the same product instead of creating another.
				ws.PlanResyncAll();
				ws.SyncProducts();
				Assert.Equal("Robe longue", boutique.Shop.Localized("products", produit["id"], "name", 1));
				Assert.Single(boutique.Shop.List("products"));
			}
		}
	}
}
