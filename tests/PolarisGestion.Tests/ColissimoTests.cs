/*
 * Tests label and customs-form creation with the Colissimo web service service class. Donnees
 * builds a complete shipping scenario in a single SQL statement of chained data-modifying CTEs. It
 * returns a context set to the shipping profile, together with the customer and parcel loaded from
 * the new rows. Only the destination country, the customs code and the automatic-weight flag vary,
 * which selects the domestic label, the CN23 path or the missing-information errors. Label and
 * CN23 bodies are decoded as UTF-8 text and searched for their expected lines.
 */
using System.Text;
using InfosReaders;
using RepGestionBase;
using sydaZo.GestionCdes;
using sydaZo.TransportIntegration;
using sydaZo.TransportIntegration.WebserviceColissimo;
using Xunit;

namespace PolarisGestion.Tests
{
#pragma warning disable 612
	public class ColissimoTests
	{
		/// <summary>
		/// Un magasin de Brest expéditeur (profil, paramètres Colissimo), une cliente dont l'adresse est dans le pays iso,
		/// une commande web de deux t-shirts (250 g, code douanier codeDouane) et son colis non pesé, chez un transporteur
		/// Colissimo DOS ; rend le contexte sur le profil, la cliente et le colis.
		/// </summary>
		private static ContexteReplicateur Donnees(string iso, string codeDouane, bool poidsAutomatique, out InfosClient client, out Colis colis)
		{
			// The caller owns the returned context and disposes it; Etiquette does so with using.
			ContexteReplicateur ctx = Base.Contexte();
			string[] nos = null;
			// Each CTE feeds its RETURNING ids to the later ones, so all rows are created in one
			// statement and the final SELECT returns profile, member and parcel ids. The format
			// arguments are: {0} the destination ISO code, {1} the customs code quoted or the SQL
			// NULL, and {2} the PoidsAutomatique flag. The parcel weight is 0, so a weight can
			// only come from automatic weighing. code_ent is (1 << 14) | no_magasin; for example,
			// store 5 gives 16384 | 5 = 16389.
			ctx.SQLReader(string.Format(@"WITH fr AS (INSERT INTO pays (pays, codeiso, iso_3166a2, format_tel_mobile) VALUES ('France', 'FR', 'fr', '06########;07########') RETURNING no_pays),
				dest AS (INSERT INTO pays (pays, iso_3166a2) VALUES ('Destination', '{0}') RETURNING no_pays),
				eur AS (INSERT INTO monnaies (nom, symbole, code_int) VALUES ('Euro', '€', 'EUR') RETURNING no_monnaies),
				mag AS (INSERT INTO magasin (nom, adresse1, code_postal, ville, tel1, mail1, no_pays, no_monnaies)
					SELECT 'Boutique Test', '1 rue du Port', '29200', 'Brest', '02 98 00 00 00', 'boutique@example.org', fr.no_pays, eur.no_monnaies FROM fr, eur RETURNING no_magasin),
				pro AS (INSERT INTO profil (utilisateur, no_magasin) SELECT 'Expéditeur', no_magasin FROM mag RETURNING no_profil),
				par AS (INSERT INTO params_utilisateur (no_profil, cle, valeur) SELECT no_profil, p.cle, p.valeur FROM pro,
					(VALUES ('ParamsColissimoContractNo', '123456'), ('ParamsColissimoContractPassword', 'secret'), ('ParamsColissimoFormatEtq', '1'),
						('ParamsColissimoDecalageX', '0'), ('ParamsColissimoDecalageY', '0')) AS p (cle, valeur)),
				sit AS (INSERT INTO si_site (libelle, no_magasin) SELECT 'Site Test', no_magasin FROM mag RETURNING no_si_site),
				tra AS (INSERT INTO si_transporteur (no_si_site, nom, webservice_params) SELECT no_si_site, 'Colissimo', '<TransportIntegrationParams><Type>WebserviceColissimo</Type><ParamsColissimo><TypeProduit>DOS</TypeProduit><Assurance>false</Assurance><PoidsEmballage>100</PoidsEmballage><PoidsAutomatique>{2}</PoidsAutomatique></ParamsColissimo></TransportIntegrationParams>' FROM sit RETURNING no_si_transporteur),
				cli AS (INSERT INTO membre (nom, prenom, tel1, mail) VALUES ('Dupont', 'Marie', '06 12 34 56 78', 'marie.dupont@example.org') RETURNING no_membre),
				adr AS (INSERT INTO adresses (no_membre, adresse1, adresse2, code_postal, ville, no_pays)
					SELECT no_membre, 'Bâtiment B', '12 avenue des Lilas', '75011', 'Paris', dest.no_pays FROM cli, dest RETURNING no_adresses),
				mdl AS (INSERT INTO modele (code_modele, libelle, poids, codedouane, no_pays) SELECT 'TSHIRT', 'T-shirt', 250, {1}, no_pays FROM fr RETURNING no_modele),
				cm AS (INSERT INTO critmod (no_modele) SELECT no_modele FROM mdl RETURNING no_critmod),
				tai AS (INSERT INTO libtaille (libelle) VALUES ('M') RETURNING no_libtaille),
				art AS (INSERT INTO article (no_critmod, no_libtaille, no_magasin) SELECT no_critmod, no_libtaille, no_magasin FROM cm, tai, mag RETURNING no_article),
				cod AS (INSERT INTO code (code, type) VALUES ('3700000000017', 0) RETURNING no_code),
				cc AS (INSERT INTO critcode (no_critmod, no_libtaille, no_code) SELECT no_critmod, no_libtaille, no_code FROM cm, tai, cod),
				cde AS (INSERT INTO si_entcdecli (no_si_site, no_magasin, no_membre, typecommande, etat, code_ent, date_cde, date_cde_year, frais_de_port, remise_client, no_adresses, no_si_transporteur)
					SELECT no_si_site, no_magasin, no_membre, 0, 1, (1 << 14) | no_magasin, now(), EXTRACT(YEAR FROM now()), 5.90, 0, no_adresses, no_si_transporteur FROM sit, mag, cli, adr, tra RETURNING no_si_entcdecli),
				lig AS (INSERT INTO si_ligcdecli (no_si_entcdecli, no_critmod) SELECT no_si_entcdecli, no_critmod FROM cde, cm RETURNING no_si_ligcdecli),
				det AS (INSERT INTO si_detcdecli (no_si_ligcdecli, no_article, pvuttc, pvuttc_normal, taxe1, taxe2, qte_cde, qte_exp, qte_annul)
					SELECT no_si_ligcdecli, no_article, 19.90, 19.90, 1.2, 1, 2, 2, 0 FROM lig, art RETURNING no_si_detcdecli),
				col AS (INSERT INTO si_colis (no_si_entcdecli, no_adresses, no_si_transporteur, poids) SELECT no_si_entcdecli, no_adresses, no_si_transporteur, 0 FROM cde, adr, tra RETURNING no_si_colis),
				cdt AS (INSERT INTO si_colisdet (no_si_colis, no_si_detcdecli, qte_liv) SELECT no_si_colis, no_si_detcdecli, 2 FROM col, det)
				SELECT pro.no_profil, cli.no_membre, col.no_si_colis FROM pro, cli, col", iso, codeDouane == null ? "NULL" : "'" + codeDouane + "'", poidsAutomatique ? "true" : "false"),
				r => nos = new[] { r.DataReader.GetString(0), r.DataReader.GetString(1), r.DataReader.GetString(2) });
			// The three ids are read as strings in SELECT order. The profile is the one under
			// which the Colissimo contract parameters were inserted.
			ctx.NoProfil = nos[0];
			client = InfosClient.CreateFromNo(ctx.ProgressTraitment, ctx.Pool, nos[1]);
			colis = Colis.CreateFromNo(ctx.ProgressTraitment, ctx.Pool, ctx.UserParams, nos[2]);
			return ctx;
		}

		/// <summary>
		/// Defaults give a parcel that can be labelled: customs code 610910 and automatic weight.
		/// The context is disposed as soon as CreerEtiquette returns.
		/// </summary>
		private static ReponseEtiquette Etiquette(string iso, string codeDouane = "610910", bool poidsAutomatique = true)
		{
			InfosClient client;
			Colis colis;
			using (ContexteReplicateur ctx = Donnees(iso, codeDouane, poidsAutomatique, out client, out colis))
				return new GARVARENColissimoService(ctx.UserParams).CreerEtiquette(ctx, client, colis);
		}

		[Fact]
		public void EtiquetteDUnColisPourLaFrance()
		{
			// France needs no customs declaration, so CN23 is null and only the PDF is checked.
			ReponseEtiquette reponse = Etiquette("fr");
			Assert.StartsWith("6A", reponse.NoColis);
			Assert.Null(reponse.CN23);
			string etiquette = Encoding.UTF8.GetString(reponse.PDF);
			Assert.Contains("Colis : " + reponse.NoColis, etiquette);
			Assert.Contains("Format : PDF_10x15_300dpi", etiquette);
			// poids automatique : 100 g d'emballage et deux t-shirts de 250 g
			Assert.Contains("Poids : 0.6 kg", etiquette);
			// The destination address is stored with iso_3166a2 'fr', but it is printed as FR.
			Assert.Contains("Destinataire : Dupont Marie\n  Bâtiment B\n  12 avenue des Lilas\n  75011 Paris\n  FR", etiquette);
			// The store name is printed in capitals, while its street and town keep their case.
			Assert.Contains("Expéditeur : BOUTIQUE TEST\n  1 rue du Port\n  29200 Brest", etiquette);
		}

		[Fact]
		public void HorsUnionEuropeenneLaDeclarationEnDouaneDonneUnCN23()
		{
			// A US destination switches the product to COLI and adds a CN23 with category 3.
			ReponseEtiquette reponse = Etiquette("us");
			Assert.StartsWith("6A", reponse.NoColis);
			Assert.Contains("Produit : COLI", Encoding.UTF8.GetString(reponse.PDF));
			string cn23 = Encoding.UTF8.GetString(reponse.CN23);
			Assert.Contains("Catégorie : 3", cn23);
			// valeur hors taxe : 19,90 / 1,2
			Assert.Contains("Article : TSHIRT M ; quantité 2 ; poids unitaire 0.25 kg ; valeur unitaire 16.58 EUR ; SH 610910 ; origine FR ; réf. 3700000000017", cn23);
		}

		[Fact]
		public void UneInformationManquanteEstNommee()
		{
			// Without automatic weighing, the 0 g parcel has no weight, and the exception names
			// poids_colis.
			TransportIntegrationMissingException poids = Assert.Throws<TransportIntegrationMissingException>(() => Etiquette("fr", poidsAutomatique: false));
			Assert.Equal(TransportIntegrationMissingException.MissingInfo.poids_colis, poids.InfoMissing);
			Assert.EndsWith(" : poids du colis", poids.Message);

			// The customs code is only required outside the EU, so a null code with a US
			// destination raises hscode. The message names the product by barcode, model code and
			// size.
			TransportIntegrationMissingException douane = Assert.Throws<TransportIntegrationMissingException>(() => Etiquette("us", codeDouane: null));
			Assert.Equal(TransportIntegrationMissingException.MissingInfo.hscode, douane.InfoMissing);
			Assert.Equal("Il manque les informations suivantes pour le produit «3700000000017 - TSHIRT M» : code tarifaire harmonisé", douane.Message);
		}

		[Fact]
		public void LeTestEnvoieUneCommandeEnModeTest()
		{
			InfosClient client;
			Colis colis;
			using (ContexteReplicateur ctx = Donnees("fr", "610910", true, out client, out colis))
			{
				GARVARENColissimoService service = new GARVARENColissimoService(ctx.UserParams);
				// Test succeeds against the service with the stored contract and DOM product, and
				// leaves TestMode false.
				Assert.True(service.Test(ctx, new ParametresColissimoTransporteur { TypeProduit = Produits.DOM }));
				Assert.False(service.TestMode);

				// avec un mauvais mot de passe, le service refuse et le test échoue
				ctx.SqlQueryScalar("UPDATE params_utilisateur SET valeur = 'faux' WHERE cle = 'ParamsColissimoContractPassword' AND no_profil = " + ctx.NoProfil, 0);
				// The password is changed in params_utilisateur for this profile only. The failure
				// message must mention the password.
				Assert.Contains("mot de passe", Assert.ThrowsAny<System.Exception>(() => new GARVARENColissimoService(ctx.UserParams).Test(ctx, new ParametresColissimoTransporteur())).Message);
			}
		}

		[Fact]
		public void UnColisNEstPasCompatibleSousCetteLicence()
		{
			InfosClient client;
			Colis colis;
			using (ContexteReplicateur ctx = Donnees("fr", "610910", true, out client, out colis))
			{
				// The transporter is configured for the Colissimo web service, so the false result
				// below comes from ColisEstCompatible itself and not from the transport type.
				Assert.Equal(TransportServiceType.WebserviceColissimo, TransportIntegrationParams.LoadFromXML(colis.Transporteur.WebserviceParams).Type);
				Assert.False(GARVARENColissimoService.ColisEstCompatible(ctx, colis));
			}
		}
	}
#pragma warning restore 612
}
