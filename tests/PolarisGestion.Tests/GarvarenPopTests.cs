/*
 * Tests the service's pop loop for GARVAREN sites. Each test builds a BoutiqueGarvaren and queues
 * SOAP request batches in its shop through Importe, which waits until the service has pulled them.
 * The resulting rows are then read back with SQL. One SOAPMsg is queued per string array, so
 * order-dependent requests such as a client and then its order go into the same message or an
 * earlier one. Random numbers from Numero serve as client, order and address ids, so tests sharing
 * the database do not collide. Site copying and the address check list for PrestaShop are covered
 * as well.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using RepGestionBase;
using sydaZo.IPSIO;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Demandes d'un site GARVAREN (clients, adresses, commandes…) tirées par la boucle « pop » du service,
	/// et les copies de site.
	/// </summary>
	[Collection("Serveur")]
	public class GarvarenPopTests
	{
		/// <summary>
		/// A single Random is shared by all tests. Numero locks it because tests may call it from
		/// several threads.
		/// </summary>
		private static readonly Random _Hasard = new Random();

		private static long Numero()
		{
			// The result falls between 700000000 and 799999999.
			lock (_Hasard)
				return 700000000 + _Hasard.Next(100000000);
		}

		private static string Requete(string type, string champs)
		{
			return "<SOAPRequest xsi:type=\"" + type + "\">" + champs + "</SOAPRequest>";
		}

		/// <summary>
		/// Met les messages en file dans la boutique et attend que la boucle pop du service en ait confirmé tant.
		/// </summary>
		private static void Importe(BoutiqueGarvaren site, int restants, params string[][] messages)
		{
			// le site chargé (sa configuration poussée), sa boucle pop tourne : un rechargement ne l'arrêtera pas en cours de lot
			Base.DemarreServeur();
			// When the shop has no config record yet, the daemon is told to push its configuration
			// again. The wait that follows blocks until it arrives, so the pop loop is running
			// before messages are queued.
			if (site.Shop.Records("config").Count == 0)
				Base.Daemon.Garvaren.InvalidateConfig();
			Assert.True(Base.Attend(() => site.Shop.Records("config").Count > 0, 300));
			// Each array of request strings becomes one SOAPMsg; requests from separate arrays are
			// never merged.
			foreach (string[] requetes in messages)
				site.Shop.QueuePop("<SOAPMsg xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Requests>" + string.Concat(requetes) + "</Requests></SOAPMsg>");
			// restants is the number of messages expected to stay queued: 0 when all succeed, and
			// 1 in the test where one message fails.
			Assert.True(Base.Attend(() => site.Shop.PopQueueCount == restants, 300));
		}

		private static string Client(long no)
		{
			return Requete("SOAPRequestMembre", $"<NoMembre>{no}</NoMembre><Nom>Durand</Nom><Prenom>Paul</Prenom><Mail>paul{no}@exemple.fr</Mail><MotDePasse>s3cret</MotDePasse>");
		}

		/// <summary>
		/// Amounts are sent multiplied by 100: shipping 590 becomes 5.90, and a unit price of 4990
		/// becomes 49.90 for a quantity of 2.
		/// </summary>
		private static string Commande(BoutiqueGarvaren site, long noCde, long noClient)
		{
			return Requete("SOAPRequestCreateCde", $"<IdCde>{noCde}</IdCde><IdClient>{noClient}</IdClient><SQLDateTime>{DateTime.Now:yyyy-MM-dd HH:mm:ss}</SQLDateTime><FraisDePortx100>590</FraisDePortx100>"
				+ $"<Details><SOAPRequestCdeDetail><NoCritmod>{site.NoCritmod}</NoCritmod><NoLibTaille>{site.NoTaille}</NoLibTaille><Qty>2</Qty><PVUTTCx100>4990</PVUTTCx100><PVUTTCNormalx100>4990</PVUTTCNormalx100></SOAPRequestCdeDetail></Details>");
		}

		/// <summary>
		/// Follows detail to line to order header and joins the asked columns with '|'. When
		/// several rows match, the last one read wins, and null means none matched.
		/// </summary>
		private static string Ligne(ContexteMetier ctx, long noCde, string colonnes)
		{
			string ligne = null;
			ctx.SQLReader($"SELECT {colonnes} FROM si_detcdecli d JOIN si_ligcdecli l USING (no_si_ligcdecli) JOIN si_entcdecli e USING (no_si_entcdecli) WHERE e.no_si_entcdecli = {noCde}",
				r => ligne = string.Join("|", Enumerable.Range(0, r.DataReader.FieldCount).Select(i => r.DataReader.GetString(i))));
			return ligne;
		}

		[Fact]
		public void UnNouveauClientArriveAvecSonAdresse()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero();
				Importe(site, 0, new[] { Client(client), Requete("SOAPRequestAddress", $"<NoMembre>{client}</NoMembre><TypeAdresse>1</TypeAdresse><Libelle>maison</Libelle>"
					+ "<Adresse1>3 Rue des Lilas</Adresse1><CodePostal>35000</CodePostal><Ville>Rennes</Ville>") });
				// The member id sent in the request becomes no_membre itself.
				Assert.Equal($"Durand|paul{client}@exemple.fr", ctx.SqlQueryScalar<string>($"SELECT nom || '|' || mail FROM membre WHERE no_membre = {client}", null));
				// Street and town are stored in lower case, while the label keeps its case.
				Assert.Equal("3 rue des lilas|rennes", ctx.SqlQueryScalar<string>($"SELECT adresse1 || '|' || ville FROM adresses WHERE no_membre = {client} AND libelle = 'maison'", null));

				// l'adresse retrouvée par son ancien libellé, majuscules comprises, est modifiée et non recréée
				string adresse = "<Adresse1>3 Rue des Lilas</Adresse1><CodePostal>35000</CodePostal>";
				// The first message renames 'maison' to 'Maison' in Brest. The second finds the
				// address by OldLibelle 'Maison' and moves it to Vannes. A single row must remain.
				Importe(site, 0, new[] { Requete("SOAPRequestAddress", $"<NoMembre>{client}</NoMembre><TypeAdresse>1</TypeAdresse><OldLibelle>maison</OldLibelle><Libelle>Maison</Libelle>{adresse}<Ville>Brest</Ville>") },
					new[] { Requete("SOAPRequestAddress", $"<NoMembre>{client}</NoMembre><TypeAdresse>1</TypeAdresse><OldLibelle>Maison</OldLibelle><Libelle>Maison</Libelle>{adresse}<Ville>Vannes</Ville>") });
				Assert.Equal("Maison|vannes", ctx.SqlQueryScalar<string>($"SELECT string_agg(libelle || '|' || ville, ';') FROM adresses WHERE no_membre = {client}", null));

				// un client sans famille (ni adresse de famille) reçoit aussi son adresse
				Importe(site, 0, new[] { Requete("SOAPRequestAddress", $"<NoMembre>{site.NoMembre}</NoMembre><TypeAdresse>1</TypeAdresse><Libelle>bureau</Libelle>{adresse}<Ville>Rennes</Ville>") });
				Assert.Equal("rennes", ctx.SqlQueryScalar<string>($"SELECT ville FROM adresses WHERE no_membre = {site.NoMembre} AND libelle = 'bureau'", null));
			}
		}

		[Fact]
		public void UneCommandeArriveAvecSesLignesEtSaTva()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), cde = Numero();
				Importe(site, 0, new[] { Client(client), Commande(site, cde, client) });
				// The order keeps the sent id, and 590 becomes 5.90 of shipping.
				Assert.Equal($"{client}|{site.NoSite}|5.90", ctx.SqlQueryScalar<string>($"SELECT no_membre || '|' || no_si_site || '|' || frais_de_port::numeric(10,2) FROM si_entcdecli WHERE no_si_entcdecli = {cde}", null));
				// taxe1 is 1.20 for the site's article; the shown code does not send it.
				Assert.Equal($"{site.NoArticle}|2|49.90|1.20", Ligne(ctx, cde, "d.no_article, d.qte_cde::int, d.pvuttc::numeric(10,2), d.taxe1::numeric(10,2)"));
			}
		}

		[Fact]
		public void LeDetailDUneCommandeEstMisAJour()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), cde = Numero();
				// A detail request for an existing order and the same variant and size replaces
				// quantity and price on the existing line.
				Importe(site, 0, new[] { Client(client), Commande(site, cde, client) },
					new[] { Requete("SOAPRequestCdeDetail", $"<IdCde>{cde}</IdCde><NoCritmod>{site.NoCritmod}</NoCritmod><NoLibTaille>{site.NoTaille}</NoLibTaille><Qty>5</Qty><PVUTTCx100>4490</PVUTTCx100><PVUTTCNormalx100>4990</PVUTTCNormalx100>") });
				Assert.Equal("5|44.90", Ligne(ctx, cde, "d.qte_cde::int, d.pvuttc::numeric(10,2)"));
			}
		}

		[Fact]
		public void UneCommandeEstAnnulee()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), cde = Numero();
				Importe(site, 0, new[] { Client(client), Commande(site, cde, client) }, new[] { Requete("SOAPRequestCancelCde", $"<IdCde>{cde}</IdCde>") });
				// Cancelling sets qte_annul to the ordered quantity of 2 and stamps
				// date_annulation.
				Assert.Equal("2|true", Ligne(ctx, cde, "d.qte_annul::int, (e.date_annulation IS NOT NULL)::text"));
			}
		}

		[Fact]
		public void UneCommandeEstConfirmee()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), cde = Numero();
				Importe(site, 0, new[] { Client(client), Commande(site, cde, client) }, new[] { Requete("SOAPRequestConfirmCde", $"<IdCde>{cde}</IdCde>") });
				// Confirmation moves the order to state 10.
				Assert.Equal(10, ctx.SqlQueryScalar<int>($"SELECT etat FROM si_entcdecli WHERE no_si_entcdecli = {cde}", -1));
			}
		}

		[Fact]
		public void UneAdresseEstCreeeModifieePuisSupprimee()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), adresse = Numero();
				string champs = $"<NoAdresse>{adresse}</NoAdresse><NoMembre>{client}</NoMembre><Libelle>bureau</Libelle><Adresse1>1 place du Marché</Adresse1><CodePostal>75001</CodePostal>";
				// With NoAdresse given, the second request updates the same row, which becomes
				// Lyon, instead of adding one.
				Importe(site, 0, new[] { Client(client), Requete("SOAPRequestAddress", champs + "<Ville>Paris</Ville>") }, new[] { Requete("SOAPRequestAddress", champs + "<Ville>Lyon</Ville>") });
				Assert.Equal("lyon|0", ctx.SqlQueryScalar<string>($"SELECT ville || '|' || quarantaine FROM adresses WHERE no_adresses = {adresse}", null));

				// Deleting keeps the row and sets quarantaine to 1.
				Importe(site, 0, new[] { Requete("SOAPRequestAddress", $"<NoAdresse>{adresse}</NoAdresse><Delete>true</Delete>") });
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT quarantaine FROM adresses WHERE no_adresses = {adresse}", -1));
			}
		}

		[Fact]
		public void LesAutresDemandesFontCeQueDitLeurNom()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long client = Numero(), cde = Numero();
				// The voucher, card and reservation are created before the import, all tied to the
				// client id that the import will create.
				long codeBon = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO code (code, type) VALUES ('BON{client}', 0) RETURNING no_code");
				long bon = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO bon (no_code, no_membre, montant, n_retour, date_validite, type_bon) VALUES ({codeBon}, {client}, 10, 0, CURRENT_DATE + 30, 0) RETURNING no_bon");
				long carte = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO carte (no_membre, date_validite) VALUES ({client}, CURRENT_DATE + 30) RETURNING no_carte");
				long resa = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_entcdecli (no_si_site, no_magasin, no_membre, typecommande, etat) VALUES ({site.NoSite}, {site.NoMagasin}, {client}, 1, 0) RETURNING no_si_entcdecli");
				Importe(site, 0, new[] {
					Client(client), Commande(site, cde, client),
					Requete("SOAPRequestUserRating", $"<NoMembre>{client}</NoMembre><NoModele>{site.NoModele}</NoModele><Rate>4</Rate><Libelle>Très bien</Libelle><Avis>Belle matière</Avis>"),
					Requete("SOAPRequestVisit", $"<NoMembre>{client}</NoMembre><IP>192.0.2.7</IP>"),
					Requete("SOAPRequestUseBon", $"<IdCde>{cde}</IdCde><NoBon>{bon}</NoBon>"),
					Requete("SOAPRequestUseCC", $"<IdCde>{cde}</IdCde><NoCarte>{carte}</NoCarte>"),
					Requete("SOAPRequestUseResa", $"<IdCde>{cde}</IdCde><IdResa>{resa}</IdResa>"),
					Requete("SOAPRequestDoVte", $"<IdCde>{cde}</IdCde>") });

				Assert.Equal("4|Très bien", ctx.SqlQueryScalar<string>($"SELECT rate || '|' || libelle FROM si_userrating WHERE no_membre = {client} AND no_modele = {site.NoModele}", null));
				Assert.Equal("192.0.2.7", ctx.SqlQueryScalar<string>($"SELECT ip FROM si_visite WHERE no_membre = {client} AND no_si_site = {site.NoSite}", null));
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM si_modreg WHERE no_si_entcdecli = {cde} AND no_bon = {bon}", 0));
				// The card and reservation are linked to the order, and DoVte leaves it in state
				// 40.
				Assert.Equal($"{carte}|{resa}|40", ctx.SqlQueryScalar<string>($"SELECT no_carte || '|' || no_resa || '|' || etat FROM si_entcdecli WHERE no_si_entcdecli = {cde}", null));
				// Selling ships the whole quantity of 2.
				Assert.Equal("2", Ligne(ctx, cde, "d.qte_exp::int"));
			}
		}

		[Fact]
		public void UneDemandePourUnClientInconnuEchoueSansPerdreLesAutres()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long inconnu = Numero(), client = Numero(), cde = Numero();
				// The order for an unknown client fails and its message stays queued (1 left). The
				// client in the following message is still created.
				Importe(site, 1, new[] { Commande(site, cde, inconnu) }, new[] { Client(client) });
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM membre WHERE no_membre = {client}", 0));
				Assert.Equal(0, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM si_entcdecli WHERE no_si_entcdecli = {cde}", -1));
			}
		}

		[Fact]
		public void CopieLesDonneesPublieesDUnSiteSurUnAutre()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				long copie = BoutiqueGarvaren.Insert(ctx, "INSERT INTO si_site (libelle, site_type) VALUES ('Copie', 0) RETURNING no_si_site");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_marque (no_marque, no_si_site, libelle, smart_url) VALUES (42, {site.NoSite}, 'Marque du site', 'marque-du-site') RETURNING no_si_marque");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_modele (no_modele, no_si_site, libelle, description) VALUES ({site.NoModele}, {site.NoSite}, 'Chemise en lin', 'Coupe droite') RETURNING no_si_modele");

				// Copying twice must not duplicate rows: string_agg would join duplicates with ';'
				// and the equality checks would fail.
				garvarenSite.CopySite(ctx, site.NoSite, copie);
				garvarenSite.CopySite(ctx, site.NoSite, copie);

				Assert.Equal("Marque du site|marque-du-site", ctx.SqlQueryScalar<string>($"SELECT string_agg(libelle || '|' || smart_url, ';') FROM si_marque WHERE no_si_site = {copie} AND no_marque = 42", null));
				Assert.Equal("Chemise en lin|Coupe droite", ctx.SqlQueryScalar<string>($"SELECT string_agg(libelle || '|' || description, ';') FROM si_modele WHERE no_si_site = {copie}", null));
				// Only the first character of the boolean text is compared, 't' for true.
				Assert.Equal("t", ctx.SqlQueryScalar<string>($"SELECT (COUNT(*) > 0)::text FROM si_critmod WHERE no_si_site = {copie} AND no_critmod = {site.NoCritmod} AND published = 1", null).Substring(0, 1));
			}
		}

		[Fact]
		public void EcritLaListeDeControleDesAdressesPourPrestaShop()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			using (BoutiqueGarvaren site = new BoutiqueGarvaren(ctx))
			{
				// Only the URL is configured. The check list's first line is that URL's scheme and
				// host, without /api/.
				long presta = BoutiqueGarvaren.Insert(ctx, "INSERT INTO si_site (libelle, site_type, params) VALUES ('PrestaShop', 2, '<PrestaShopXmlConfig><URL>http://boutique.exemple/api/</URL></PrestaShopXmlConfig>') RETURNING no_si_site");
				// The site's model is moved to brand 0, which has a smart URL, so that brand's
				// page appears in the list.
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_marque (no_marque, no_si_site, smart_url) VALUES (0, {site.NoSite}, 'marques/lin') RETURNING no_si_marque");
				ctx.SqlQueryScalar<int>($"UPDATE modele SET no_marque = 0 WHERE no_modele = {site.NoModele} RETURNING 0", 0);
				// A brand with no smart URL whose variant is published on the site. Its page must
				// not show up as a bare "/" line.
				long marque = BoutiqueGarvaren.Insert(ctx, "INSERT INTO marque (nom) VALUES ('Sans adresse') RETURNING no_marque");
				long modele = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO modele (code_modele, libelle, no_groupe_taxe, no_marque) VALUES ('PANT01', 'Pantalon', 1, {marque}) RETURNING no_modele");
				long critmod = BoutiqueGarvaren.Insert(ctx, $"INSERT INTO critmod (no_modele, libelle) VALUES ({modele}, 'Bleu') RETURNING no_critmod");
				BoutiqueGarvaren.Insert(ctx, $"INSERT INTO si_critmod (no_critmod, no_si_site, published) VALUES ({critmod}, {site.NoSite}, 1) RETURNING no_si_critmod");

				string zip = garvarenSite.ConvertURL2PrestaShop(ctx, site.NoSite, presta);
				try
				{
					using (ZipFile archive = new ZipFile(zip))
					using (StreamReader liste = new StreamReader(archive.GetInputStream(archive.GetEntry("check.list"))))
					{
						string[] lignes = liste.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
						Assert.Equal("http://boutique.exemple", lignes[0]);
						// Product entries combine the model code and the variant id.
						Assert.Contains($"/produit/CHEM01,id-{site.NoCritmod}", lignes);
						Assert.Contains("/marques/lin", lignes);
						Assert.DoesNotContain("/", lignes);
					}
				}
				finally
				{
					// The archive is deleted even when an assertion fails.
					File.Delete(zip);
				}
			}
		}
	}
}
