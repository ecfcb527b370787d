/*
 * Drives the PrestaShop bridge LinkApi against the PrestaShopShop held by a Boutique fixture. The
 * fixture inserts a full product chain, a customer and the site parameters. Each Sync goes through
 * a fresh Connecte, which builds a PrestaShopWebSiteConfiguration from the site row. The tests
 * then inspect the XML documents the shop's module received. Syncs are selected by the
 * syncCatalog, syncStock and syncClient flags. The tests cover what a second sync sends, the
 * minimum module version, order import, full resync and upload in parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RepGestionBase;
using StandIns;
using sydaZo.PrestaShop;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Le pont PrestaShop par le module PolarisLink (LinkApi), avec la boutique remplaçante : un site PrestaShop avec son
	/// magasin, un modèle en une taille avec son code, son stock et son prix, et un client.
	/// </summary>
	[Collection("Serveur")]
	public class LinkApiTests
	{
		/// <summary>
		/// Builds everything one published product needs for a PrestaShop site, with random codes
		/// so repeated runs do not collide on code, mail or store code.
		/// </summary>
		private sealed class Boutique : IDisposable
		{
			public readonly PrestaShopShop Shop;
			/// <summary>
			/// Eight hex characters of a new Guid; the article code is this value plus "-M", and
			/// the customer mail is this value in lower case.
			/// </summary>
			public readonly string Code = "LA" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// le module reçoit les magasins par leur code numérique
			public readonly int CodeMagasin = new Random().Next(1000, 99999);
			/// <summary>
			/// Numbers returned by the inserts, kept so tests can query rows and match module
			/// elements against them.
			/// </summary>
			public long NoSite, NoMagasin, NoCritmod, NoModele, NoArticle, NoMembre, NoPhoto;

			public Boutique(ContexteMetier ctx)
			{
				// The same API key "CLEAPI" is written into the site params below, and the shop's
				// Url is read from this object.
				Shop = new PrestaShopShop(0, "CLEAPI", "1.6.1.24");
				long pays = BoutiqueGarvaren.Insert(ctx, "INSERT INTO pays (pays, codeiso) VALUES ('France', 'FR') RETURNING no_pays");
				long magasin = NoMagasin = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO magasin (code_magasin, nom, no_pays) VALUES ('{CodeMagasin}', 'Boutique PolarisLink', {pays}) RETURNING no_magasin");
				long taxe = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO taxe (no_groupe_taxe, no_pays, ordre) VALUES (1, {pays}, 1) RETURNING no_taxe");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO tauxtaxe (no_taxe, taux, date_debut, date_fin) VALUES ({taxe}, 0.20, '2000-01-01', '2100-01-01') RETURNING no_tauxtaxe");
				// site_type 2 with a PrestaShopXmlConfig that turns on UseLinkAPI and maps tax
				// group 1 to PrestaShop id 1, matching the tax group given to the modele.
				NoSite = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_site (site_type, no_magasin, libelle, params) VALUES (2, {magasin}, 'Boutique PolarisLink', "
					+ $"'<PrestaShopXmlConfig><URL>{Shop.Url}</URL><APIKey>CLEAPI</APIKey><LangID>1</LangID><UseLinkAPI>true</UseLinkAPI>"
					+ "<GroupesTaxes><GroupeTaxe><NoGroupeTaxe>1</NoGroupeTaxe><IdPrestaShop>1</IdPrestaShop></GroupeTaxe></GroupesTaxes></PrestaShopXmlConfig>') RETURNING no_si_site");
				// Published link between the store and the site; without it the store's stock is
				// not the one being checked.
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_magasin (no_magasin, no_si_site, published) VALUES ({magasin}, {NoSite}, 1) RETURNING no_si_magasin");
				// un produit publié a tous ses niveaux : marque, classification, catégories, collection, saison, niveaux 1 à 4
				long marque = BoutiqueGarvaren.Insert(ctx, "INSERT INTO marque (nom) VALUES ('Maison Lila') RETURNING no_marque");
				long classification = BoutiqueGarvaren.Insert(ctx, "INSERT INTO classification (libelle, t_niveau) VALUES ('Robes', 1) RETURNING no_classification");
				// Four rows, one per table categorie1 to categorie4, whose numbers fill the four
				// no_categorieN columns of the modele through string.Join.
				long[] categories = Enumerable.Range(1, 4).Select(n => BoutiqueGarvaren.Insert(ctx, $"INSERT INTO categorie{n} (libelle) VALUES ('Catégorie {n}') RETURNING no_categorie{n}")).ToArray();
				long[] niveaux = Enumerable.Range(1, 4).Select(n => BoutiqueGarvaren.Insert(ctx, $"INSERT INTO niveau{n} (libelle) VALUES ('Niveau {n}') RETURNING no_niveau{n}")).ToArray();
				long collection = BoutiqueGarvaren.Insert(ctx, "INSERT INTO collection (libelle) VALUES ('Été') RETURNING no_collection");
				long saison = BoutiqueGarvaren.Insert(ctx, "INSERT INTO saison (libelle) VALUES ('2026') RETURNING no_saison");
				// The md5 and size are later read back from ModulePhotos as "md5-size", here
				// "0123456789abcdef-4".
				NoPhoto = BoutiqueGarvaren.Insert(ctx, "INSERT INTO photo (md5, size, image) VALUES ('0123456789abcdef', 4, '\\x89504e47') RETURNING no_photo");
				long sequence = BoutiqueGarvaren.Insert(ctx, "INSERT INTO sequencephoto (nom) VALUES ('Robe') RETURNING no_sequencephoto");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) VALUES ({sequence}, {NoPhoto}, 0) RETURNING no_listesequencephoto");
				// Brand, classification and the four categories give the modele every level the
				// sync looks up.
				NoModele = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO modele (code_modele, libelle, no_groupe_taxe, no_marque, no_classification, no_categorie1, no_categorie2, no_categorie3, no_categorie4) "
					+ $"VALUES ('{Code}', 'Robe longue', 1, {marque}, {classification}, {string.Join(", ", categories)}) RETURNING no_modele");
				// The colour row carries collection, season, photo sequence and the four niveau
				// numbers, and is then published on the site.
				long critmod = NoCritmod = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO critmod (no_modele, libelle, no_collection, no_saison, no_sequencephoto, no_niveau1, no_niveau2, no_niveau3, no_niveau4) "
					+ $"VALUES ({NoModele}, 'Bleu', {collection}, {saison}, {sequence}, {string.Join(", ", niveaux)}) RETURNING no_critmod");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({critmod}, {NoSite}, 1) RETURNING no_si_critmod");
				long taille = BoutiqueGarvaren.Insert(ctx, "INSERT INTO libtaille (ordre, libelle) VALUES (1, 'M') RETURNING no_libtaille");
				// Stock 5 is the value the warehouse element must show after the first sync, and
				// pva 60 is the sale price.
				NoArticle = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pa, pva) VALUES ({critmod}, {taille}, {magasin}, 5, 0, 10, 60) RETURNING no_article");
				// The code row, joined by critcode to colour and size, gives the sku "<Code>-M"
				// that stock elements are matched on.
				long code = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO code (code, type) VALUES ('{Code}-M', 0) RETURNING no_code");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES ({critmod}, {taille}, {code}) RETURNING no_critcode");
				long typeCarte = BoutiqueGarvaren.Insert(ctx, "INSERT INTO typecarte (libelle) VALUES ('Fidélité web') RETURNING no_typecarte");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO cartemagasin (no_typecarte, no_magasin) VALUES ({typeCarte}, {magasin}) RETURNING no_cartemagasin");
				// The customer belongs to a family attached to the store; mail is the lower-cased
				// Code at exemple.fr, and name is Martin.
				long famille = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO familleclient (no_magasin, date_create) VALUES ({magasin}, now()) RETURNING no_familleclient");
				NoMembre = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO membre (no_familleclient, mail, nom, prenom) VALUES ({famille}, '{Code.ToLower()}@exemple.fr', 'Martin', 'Alice') RETURNING no_membre");
			}

			/// <summary>
			/// A new LinkApi is built on each call, so changes made to the site params between
			/// calls are read by the next one.
			/// </summary>
			public sydaZo.PrestaShop.LinkApi.LinkApi Connecte(ContexteMetier ctx)
			{
				return new sydaZo.PrestaShop.LinkApi.LinkApi(ctx, new PrestaShopWebSiteConfiguration(ctx, NoSite));
			}

			/// <summary>
			/// Only the shop is released; rows inserted by the constructor stay in the database.
			/// </summary>
			public void Dispose()
			{
				Shop.Dispose();
			}
		}

		[Fact]
		public void SyncEnvoieLeCatalogueEtLeStockPuisRienDeNouveau()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// A full sync sends catalog, stock and customers in one pass.
				boutique.Connecte(ctx).Sync(ctx);

				// Assert.Single requires exactly one product whose group attribute is the modele
				// number.
				XElement produit = Assert.Single(boutique.Shop.ModuleElements("product"), p => (string)p.Attribute("group") == boutique.NoModele.ToString());
				Assert.Equal("Robe longue", (string)produit.Element("name"));
				XElement stock = Assert.Single(boutique.Shop.ModuleElements("stock"), s => ((string)s.Attribute("sku") ?? "").Contains(boutique.Code + "-M"));
				Assert.Contains(stock.Elements("warehouse"), w => (string)w == "5");
				Assert.Contains(boutique.Shop.ModuleElements("manufacturer"), m => (string)m.Element("name") == "Maison Lila");
				Assert.Contains(boutique.Shop.ModuleElements("category"), c => (string)c.Attribute("type") == "c" && (string)c.Element("name") == "Robes");
				Assert.Equal("0123456789abcdef-4", boutique.Shop.ModulePhotos[(ulong)boutique.NoPhoto]);
				Assert.Contains(boutique.Shop.ModuleElements("customer"), c => (string)c.Attribute("mail") == boutique.Code.ToLower() + "@exemple.fr");
				// A non-null checkpoint on the site row is what the second sync is compared
				// against.
				Assert.NotNull(ctx.SqlQueryScalar<string>($"SELECT checkpoint FROM si_site WHERE no_si_site = {boutique.NoSite}", null));

				// rien n'a changé : le second passage n'envoie aucun document
				int documents = boutique.Shop.ModuleDocuments.Count;
				boutique.Connecte(ctx).Sync(ctx);
				Assert.Equal(documents, boutique.Shop.ModuleDocuments.Count);

				// une taille ajoutée, puis une collection renommée : le produit est renvoyé
				long taille = BoutiqueGarvaren.Insert(ctx, "INSERT INTO libtaille (ordre, libelle) VALUES (2, 'L') RETURNING no_libtaille");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock, qrev, pa, pva) VALUES ({boutique.NoCritmod}, {taille}, {boutique.NoMagasin}, 2, 0, 10, 60) RETURNING no_article");
				boutique.Connecte(ctx).Sync(ctx);
				Assert.Contains(XDocument.Parse(boutique.Shop.ModuleDocuments.Last()).Root.Elements("product"), p => (string)p.Attribute("group") == boutique.NoModele.ToString());
				// Renaming the collection linked to the colour must cost exactly one more
				// document, and that document holds the product.
				ctx.SqlQueryScalar<int>($"UPDATE collection SET libelle = 'Été 2026' WHERE no_collection = (SELECT no_collection FROM critmod WHERE no_critmod = {boutique.NoCritmod}) RETURNING 0", 0);
				documents = boutique.Shop.ModuleDocuments.Count;
				boutique.Connecte(ctx).Sync(ctx);
				Assert.Equal(documents + 1, boutique.Shop.ModuleDocuments.Count);
				Assert.Contains(XDocument.Parse(boutique.Shop.ModuleDocuments.Last()).Root.Elements("product"), p => (string)p.Attribute("group") == boutique.NoModele.ToString());
			}
		}
		[Fact]
		public void SyncEnvoieLesPromotionsAvecLeStockEtLesBonsAvecLesClients()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// A promotion header for the internet, valid in the store from yesterday to ten
				// days ahead, with a price of 48 instead of 60 on the article.
				long entete = BoutiqueGarvaren.Insert(ctx, "INSERT INTO soldeentete (libelle, promotion, code, internet, ndemarque) VALUES ('Printemps', 1, '', true, 1) RETURNING no_soldeentete");
				long solde = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO soldemagasin (no_soldeentete, no_magasin, date1, date_fin) VALUES ({entete}, {boutique.NoMagasin}, CURRENT_DATE - 1, CURRENT_DATE + 10) RETURNING no_soldemagasin");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO soldeprix (no_article, no_soldemagasin, p1, pvs1) VALUES ({boutique.NoArticle}, {solde}, 0.2, 48) RETURNING no_soldeprix");
				// A 15 EUR voucher for the customer, valid thirty days.
				long monnaie = BoutiqueGarvaren.Insert(ctx, "INSERT INTO monnaies (nom, symbole, code_int) VALUES ('Euro', '€', 'EUR') RETURNING no_monnaies");
				long codeBon = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO code (code, type) VALUES ('BON{boutique.Code}', 0) RETURNING no_code");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO bon (no_code, no_membre, date_emis, montant, type_bon, libelle, date_validite, no_monnaies, n_retour) "
					+ $"VALUES ({codeBon}, {boutique.NoMembre}, now(), 15, 0, 'Avoir', CURRENT_DATE + 30, {monnaie}, 0) RETURNING no_bon");

				// le stock seul : stock, entrepôts et promotions, ni produit ni client
				boutique.Connecte(ctx).Sync(ctx, syncCatalog: false, syncClient: false);
				XDocument stock = XDocument.Parse(boutique.Shop.ModuleDocuments.Last());
				Assert.Empty(stock.Root.Elements("product"));
				Assert.Empty(stock.Root.Elements("customer"));
				Assert.Contains(stock.Root.Elements("warehouse"), w => (string)w.Attribute("code") == boutique.CodeMagasin.ToString());
				Assert.Contains(stock.Root.Elements("stock"), p => ((string)p.Attribute("sku") ?? "").Contains(boutique.Code + "-M"));
				// Exactly one discount plan lists the article's sku, and it contains at least one
				// discount.
				XElement plan = Assert.Single(stock.Root.Elements("productdiscountplan"), p => ((string)p.Attribute("skus") ?? "").Contains(boutique.Code + "-M"));
				Assert.NotEmpty(plan.Descendants("discount"));

				// les clients seuls : clients et bons
				boutique.Connecte(ctx).Sync(ctx, syncCatalog: false, syncStock: false);
				XDocument clients = XDocument.Parse(boutique.Shop.ModuleDocuments.Last());
				Assert.Empty(clients.Root.Elements("stock"));
				Assert.Contains(clients.Root.Elements("customer"), c => (string)c.Attribute("mail") == boutique.Code.ToLower() + "@exemple.fr");
				Assert.Contains(clients.Root.Elements("voucher"), v => (string)v.Attribute("ref") == "BON" + boutique.Code && (string)v.Attribute("for") == boutique.Code.ToLower() + "@exemple.fr");
			}
		}

		[Fact]
		public void RefuseUnModuleAvant312()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// Version 3.11.9 is refused when connecting, while 3.12 is accepted, so the check
				// does not compare the versions as plain strings.
				boutique.Shop.SetModule("3.11.9", true, 4000000);
				Assert.ThrowsAny<Exception>(() => boutique.Connecte(ctx));
				boutique.Shop.SetModule("3.12", true, 4000000);
				Assert.NotNull(boutique.Connecte(ctx).Informations);
			}
		}

		[Fact]
		public void ImporteLesClientsEtCommandesDeLaBoutiqueUneSeuleFois()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// A payment mode row whose number is later mapped to "Carte bancaire" in the site
				// params.
				long reglement = BoutiqueGarvaren.Insert(ctx, "INSERT INTO reglement (type_reg) VALUES (1) RETURNING no_reglement");
				string mail = "web-" + boutique.Code.ToLower() + "@exemple.fr";
				// Order and payment dates five minutes ago in UTC, in the "yyyy-MM-dd HH:mm:ss"
				// form written into the order XML.
				string quand = DateTime.UtcNow.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
				boutique.Shop.CreateModuleCustomer(XElement.Parse($"<customer><title>MME</title><firstname>jeanne</firstname><lastname>Durand</lastname><optin>0</optin><mails><mail>{mail}</mail></mails></customer>"));
				// One order of one article, its sku being the fixture's "<Code>-M" at 60, paid in
				// full by card.
				boutique.Shop.CreateModuleOrder(XElement.Parse($@"<order id=""41""><date>{quand}</date><reference>REF{boutique.Code}</reference><mail>{mail}</mail>
					<total_discounts_tax_incl>0</total_discounts_tax_incl><total_shipping_tax_incl>0</total_shipping_tax_incl><total_wrapping_tax_incl>0</total_wrapping_tax_incl><total_paid>60</total_paid><payment>Carte bancaire</payment>
					<payments><payment type=""Carte bancaire"" date=""{quand}"" tid=""T41"" devise=""60"">60</payment></payments>
					<details><product sku=""{boutique.Code}-M"" ean13=""""><qty>1</qty><tax_rate>20</tax_rate><product_price_tax_incl>60</product_price_tax_incl><total_price_tax_incl>60</total_price_tax_incl></product></details></order>"));

				// sans mode de règlement pour la carte bancaire, la commande échoue : elle est redemandée une fois le mode paramétré
				boutique.Connecte(ctx).Sync(ctx, syncCatalog: false, syncStock: false, syncClient: false);
				// Inserts the Reglements mapping just before the closing tag of the existing
				// params.
				ctx.SqlQueryScalar<int>($"UPDATE si_site SET params = replace(params, '</PrestaShopXmlConfig>', '<Reglements><Reglement><Nom>Carte bancaire</Nom><NoReglement>{reglement}</NoReglement></Reglement></Reglements></PrestaShopXmlConfig>') WHERE no_si_site = {boutique.NoSite} RETURNING 0", 0);
				boutique.Connecte(ctx).Sync(ctx, syncCatalog: false, syncStock: false, syncClient: false);
				// A third pass checks that the already imported order is not imported again; the
				// count below must stay at 1.
				boutique.Connecte(ctx).Sync(ctx, syncCatalog: false, syncStock: false, syncClient: false);

				// The name is compared in upper case.
				Assert.Equal("DURAND", ctx.SqlQueryScalar<string>($"SELECT upper(nom) FROM membre WHERE mail = '{mail}'", null));
				// The % wildcard matches whatever the import writes between "Commande PrestaShop"
				// and the reference.
				string libelle = $"Commande PrestaShop % #REF{boutique.Code}";
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM ligvte WHERE libelle LIKE '{libelle}'", -1));
				// The detail line joins article number and quantity, here "<NoArticle>|1".
				Assert.Equal($"{boutique.NoArticle}|1", ctx.SqlQueryScalar<string>($"SELECT d.no_article || '|' || d.qte::int FROM detvte d JOIN ligvte l USING (no_ligvte) WHERE l.libelle LIKE '{libelle}' AND d.no_article IS NOT NULL", null));
			}
		}

		[Fact]
		public void ResyncAllRenvoieToutAuSyncSuivant()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				boutique.Connecte(ctx).Sync(ctx);
				int documents = boutique.Shop.ModuleDocuments.Count;

				var api = boutique.Connecte(ctx);
				// After ResyncAll the next sync sends a single document holding product, stock and
				// customer again, although nothing changed.
				api.ResyncAll(ctx);
				boutique.Connecte(ctx).Sync(ctx);

				Assert.Equal(documents + 1, boutique.Shop.ModuleDocuments.Count);
				XDocument document = XDocument.Parse(boutique.Shop.ModuleDocuments.Last());
				Assert.Contains(document.Root.Elements("product"), p => (string)p.Attribute("group") == boutique.NoModele.ToString());
				Assert.Contains(document.Root.Elements("stock"), p => ((string)p.Attribute("sku") ?? "").Contains(boutique.Code + "-M"));
				Assert.Contains(document.Root.Elements("customer"), c => (string)c.Attribute("mail") == boutique.Code.ToLower() + "@exemple.fr");
			}
		}

		[Fact]
		public void UnDocumentPlusGrandQueMaxUploadPartEnMorceaux()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (Boutique boutique = new Boutique(ctx))
			{
				// A limit of 512 as third argument, far smaller than the generated document, so it
				// must be sent in several parts.
				boutique.Shop.SetModule("3.12.0", false, 512);
				boutique.Connecte(ctx).Sync(ctx);

				// More than one enqueueJob request with partial=1 means the document was split;
				// the shop still rebuilds product and stock from the parts.
				Assert.True(boutique.Shop.Requests.Count(r => r.Contains("controller=api_enqueueJob&partial=1")) > 1);
				Assert.Contains(boutique.Shop.ModuleElements("product"), p => (string)p.Attribute("group") == boutique.NoModele.ToString());
				Assert.Contains(boutique.Shop.ModuleElements("stock"), p => ((string)p.Attribute("sku") ?? "").Contains(boutique.Code + "-M"));
			}
		}
	}
}
