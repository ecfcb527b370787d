/*
 * Prints each kind of till document through a printer-driver port and checks the text of the PDFs
 * produced, along with the database rows the jobs update. VenteDeCaisse is an xUnit class fixture
 * built once for the test class. It seeds a shop, a cashier profile with ticket texts, products, a
 * loyalty member, a prepaid card, a service ticket, two vouchers and one saved sale. Each test
 * opens a context under that profile and runs a job through Imprime. Imprime waits for a new PDF
 * in POLARIS_PDF_DIR, extracts its text with pdftotext, and the test then asserts on that text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Port;
using ralrifen_GestionStock.Metier.Mouvement;
using ralrifen_GestionStock.QueVeuxTu;
using ralrifen_Ventes;
using ralrifen_Ventes.Metier;
using RepCommon;
using RepGestionBase;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Une vente de caisse (deux chemises, espèces et chèque différé) sur la carte d'une cliente qui veut son ticket par
	/// e-mail, dans un magasin de Lyon, avec une carte pré-payée, un service, deux bons et les paramètres du poste.
	/// </summary>
	public class VenteDeCaisse
	{
		/// <summary>
		/// Holds the profile number as text, the form that ctx.NoProfil and the concatenated SQL
		/// below both take.
		/// </summary>
		public readonly string Profil;
		/// <summary>
		/// Keys of the seeded rows that the tests load or print again by number, since each test
		/// opens its own context.
		/// </summary>
		public readonly long Magasin, Vente, CartePrePayee, TicketService, Avoir, BonCadeau;
		/// <summary>
		/// Kept so the deferred-cheque slip can be printed from the same payment object that the
		/// sale saved.
		/// </summary>
		public readonly MetierDebit.ModReg ChequeDiffere;

		public VenteDeCaisse()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				// Each WITH step inserts one row and passes its key to the next. A country, a
				// currency and the shop are created in one statement, and only the shop number
				// comes back.
				Magasin = ctx.SqlQueryScalar<long>(@"WITH fr AS (INSERT INTO pays (pays, codeiso, iso_3166a2) VALUES ('France', 'FR', 'fr') RETURNING no_pays),
					eur AS (INSERT INTO monnaies (symbole, nom, code_int) VALUES ('€', 'Euro', 'EUR') RETURNING no_monnaies)
					INSERT INTO magasin (code_magasin, nom, no_pays, no_monnaies) SELECT 'LYON', 'Polaris Lyon', fr.no_pays, eur.no_monnaies FROM fr, eur RETURNING no_magasin", 0);
				Profil = ctx.SqlQueryScalar<long>("INSERT INTO profil (utilisateur, no_magasin) VALUES ('caisse1', " + Magasin + ") RETURNING no_profil", 0).ToString();
				// These profile parameters supply the texts that the tests look for: the e-mail
				// message, the credit-note title, and the gift-voucher title and footer.
				ctx.SqlQueryScalar("INSERT INTO params_utilisateur (no_profil, cle, valeur) VALUES (" + Profil + ", 'ParamsMessageTicketPDF', 'Voici votre ticket'), (" + Profil + ", 'ParamsBonsAvoirTitre', 'AVOIR'), ("
					+ Profil + ", 'ParamsBonscadeauxTitrefin', 'BON CADEAU'), (" + Profil + ", 'ParamsBonscadeauxTextdebutfin', 'Offert par Polaris') RETURNING 1", 0);
				long especes = ctx.SqlQueryScalar<long>("INSERT INTO reglement (type_reg) VALUES (0) RETURNING no_reglement", 0);
				long cheque = ctx.SqlQueryScalar<long>("INSERT INTO reglement (type_reg) VALUES (1) RETURNING no_reglement", 0);
				// Builds one model in one colour with sizes M and L, five of each in stock at this
				// shop. It also creates the barcodes CHEM01-M and CHEM01-L that the sale lines
				// use.
				ctx.SqlQueryScalar(@"WITH mo AS (INSERT INTO modele (code_modele, libelle) VALUES ('CHEM01', 'Chemise lin') RETURNING no_modele),
					cm AS (INSERT INTO critmod (no_modele, libelle) SELECT no_modele, 'Blanc' FROM mo RETURNING no_critmod),
					tm AS (INSERT INTO libtaille (ordre, libelle) VALUES (1, 'M') RETURNING no_libtaille),
					tl AS (INSERT INTO libtaille (ordre, libelle) VALUES (2, 'L') RETURNING no_libtaille),
					am AS (INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock) SELECT cm.no_critmod, tm.no_libtaille, " + Magasin + @", 5 FROM cm, tm),
					al AS (INSERT INTO article (no_critmod, no_libtaille, no_magasin, stock) SELECT cm.no_critmod, tl.no_libtaille, " + Magasin + @", 5 FROM cm, tl),
					cdm AS (INSERT INTO code (code, type) VALUES ('CHEM01-M', 0) RETURNING no_code),
					cdl AS (INSERT INTO code (code, type) VALUES ('CHEM01-L', 0) RETURNING no_code),
					ccm AS (INSERT INTO critcode (no_critmod, no_libtaille, no_code) SELECT cm.no_critmod, tm.no_libtaille, cdm.no_code FROM cm, tm, cdm)
					INSERT INTO critcode (no_critmod, no_libtaille, no_code) SELECT cm.no_critmod, tl.no_libtaille, cdl.no_code FROM cm, tl, cdl RETURNING 1", 0);
				// Creates a member with an e-mail address and a loyalty card holding 120 points.
				// The sale below reaches the member through the card's barcode, and the e-mail
				// test looks for that address.
				long membre = ctx.SqlQueryScalar<long>(@"WITH mb AS (INSERT INTO membre (ident, nom, prenom, mail) VALUES ('C0001', 'Martin', 'Claire', 'claire.martin@exemple.fr') RETURNING no_membre),
					tc AS (INSERT INTO typecarte (libelle) VALUES ('Fidélité') RETURNING no_typecarte),
					ca AS (INSERT INTO carte (no_membre, no_typecarte, date_emit, date_validite, p_rem, point_flottant) SELECT mb.no_membre, tc.no_typecarte, '2024-01-01', '2099-12-31', 10, 120 FROM mb, tc RETURNING no_carte),
					co AS (INSERT INTO code (code, type) VALUES ('2990000000019', 1) RETURNING no_code),
					cc AS (INSERT INTO codecarte (no_carte, no_code) SELECT ca.no_carte, co.no_code FROM ca, co)
					SELECT no_membre FROM mb", 0);
				// Creates a prepaid card worth 50 with its own barcode; the prepaid-card ticket
				// test checks both.
				CartePrePayee = ctx.SqlQueryScalar<long>("WITH co AS (INSERT INTO code (code, type) VALUES ('2980000000010', 1) RETURNING no_code) INSERT INTO cpcarte (no_code, valeur, date_depart, date_validite) SELECT no_code, 50, '2024-03-15', '2025-03-15' FROM co RETURNING no_cpcarte", 0);
				TicketService = ctx.SqlQueryScalar<long>("INSERT INTO ticketservice (titre, text_ticket) VALUES ('Retouche', 'Ourlet à retirer en magasin') RETURNING no_ticketservice", 0);
				// This is the credit note of 18.50 (type_bon 0), and the next line adds the gift
				// voucher of 20 (type_bon 1), both for the member. The tests expect each to print
				// under its own title parameter.
				Avoir = ctx.SqlQueryScalar<long>("WITH co AS (INSERT INTO code (code, type) VALUES ('BON-AVOIR-1', 0) RETURNING no_code) INSERT INTO bon (no_code, no_membre, date_emis, montant, type_bon, flag, date_validite) SELECT no_code, " + membre + ", '2024-03-15', 18.50, 0, 0, '2024-09-15' FROM co RETURNING no_bon", 0);
				BonCadeau = ctx.SqlQueryScalar<long>("WITH co AS (INSERT INTO code (code, type) VALUES ('BON-CADEAU-1', 0) RETURNING no_code) INSERT INTO bon (no_code, no_membre, date_emis, montant, type_bon, flag, date_validite) SELECT no_code, " + membre + ", '2024-03-15', 20, 1, 2, '2024-09-15' FROM co RETURNING no_bon", 0);

				// Opens the sales day for this shop and saves it before the sale is created on it.
				MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, new DateTime(2024, 3, 15, 10, 30, 0), Magasin, 1);
				journee.Sauvegarde(ctx, true);
				MetierDebit vente = journee.CreateDebit(ctx, 1, false);
				vente.AddCarte(ctx, code: "2990000000019");
				// Two shirts in M at 25 and one in L at 30 make 2 × 25 + 30 = 80, which the two
				// payments of 40 cover exactly.
				vente.AddDetail(ctx, "CHEM01-M", TAction.TA_UniteSortie, 2, 25m);
				vente.AddDetail(ctx, "CHEM01-L", TAction.TA_UniteSortie, 1, 30m);
				vente.AddModReg(especes, 40m);
				// The cheque payment is kept and given a later cash-in date, which makes it the
				// deferred cheque that the slip tests print.
				ChequeDiffere = vente.AddModReg(cheque, 40m);
				ChequeDiffere.Date_Dif = new DateTime(2024, 4, 15);
				vente.Sauvegarde(ctx, false);
				// Value throws InvalidOperationException if saving left the sale without a number.
				Vente = vente.GetLigVteNoLigVte().Value;
				// Flags the sale as wanting its ticket by e-mail; the e-mail part of the ticket
				// test depends on this flag.
				ctx.SqlQueryScalar("UPDATE ligvte SET post_email = 1 WHERE no_ligvte = " + Vente + " RETURNING 1", 0);
			}
		}

		/// <summary>
		/// Un contexte du service au nom du poste de caisse.
		/// </summary>
		public ContexteReplicateur Contexte()
		{
			// Runs the jobs under the cashier profile whose parameters were seeded above; the
			// title and message assertions rely on those rows.
			ContexteReplicateur ctx = Base.Contexte();
			ctx.NoProfil = Profil;
			return ctx;
		}
	}

	/// <summary>
	/// The "Serveur" collection stops these tests from running in parallel with the other port
	/// tests in it, which use the same database.
	/// </summary>
	[Collection("Serveur")]
	public class PortImprimanteTests : IClassFixture<VenteDeCaisse>
	{
		private readonly VenteDeCaisse _Vente;
		/// <summary>
		/// Takes the printer name from POLARIS_PRINTER, or "PDF" when it is unset. Imprime expects
		/// that printer to write its PDFs into POLARIS_PDF_DIR.
		/// </summary>
		private readonly TOptionPrinterDriver _Port = new TOptionPrinterDriver { PrinterName = Environment.GetEnvironmentVariable("POLARIS_PRINTER") ?? "PDF" };

		public PortImprimanteTests(VenteDeCaisse vente)
		{
			_Vente = vente;
		}

		/// <summary>
		/// Lance le travail et rend le texte du PDF que l'imprimante PDF a écrit pour le rapport.
		/// </summary>
		private static string Imprime(string rapport, Action travail)
		{
			string dossier = Environment.GetEnvironmentVariable("POLARIS_PDF_DIR");
			// Takes a snapshot of the files already present, so an older PDF of the same report is
			// not taken for this job's output. If POLARIS_PDF_DIR is unset, Directory.Exists(null)
			// is false and the wait below fails with the report name in its message.
			HashSet<string> avant = new HashSet<string>(Directory.Exists(dossier) ? Directory.GetFiles(dossier) : new string[0]);
			travail();
			string pdf = null;
			// Polls for the first file named after the report plus a "-" suffix that is not in the
			// snapshot.
			Assert.True(Base.Attend(() => Directory.Exists(dossier) && (pdf = Directory.GetFiles(dossier, rapport + "-*.pdf").FirstOrDefault(f => !avant.Contains(f))) != null, 30), "pas de PDF pour " + rapport);
			long taille = -1;
			// Waits until the size is non-zero and equal on two polls in a row. After the initial
			// -1, a first reading of 2048 is not yet stable; a second reading of 2048 ends the
			// wait. The result is not asserted, so the text is read even if the size never
			// settles.
			Base.Attend(() => { long t = new FileInfo(pdf).Length; bool stable = t > 0 && t == taille; taille = t; return stable; }, 10);
			// pdftotext must be on the PATH. The "-" argument sends the text to standard output,
			// which is read here to the end.
			using (Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
				return pdftotext.StandardOutput.ReadToEnd();
		}

		private MetierDebit Vente(ContexteMetier ctx)
		{
			return MetierDebit.LoadLigVte(ctx, _Vente.Vente, true, true);
		}

		[Fact]
		public void TicketDeVenteAvecEtSansPrixEtParEmail()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				// The print count is read before the job, because the test expects exactly one
				// more after the ticket.
				int impressions = ctx.SqlQueryScalar("SELECT nb_impression FROM ligvte WHERE no_ligvte = " + _Vente.Vente, -1);
				string ticket = Imprime("TICKET_CAISSE_DEFAUT", () => _Port.PrintTicket(ctx, _Vente.Vente, false));
				// The expected text starts with the report name and then the sale number, each on
				// its own line.
				Assert.StartsWith("TICKET_CAISSE_DEFAUT\n" + _Vente.Vente + "\n", ticket);
				// 120 is the card's point balance seeded in the fixture, and the barcode is the
				// loyalty card's.
				Assert.Contains("point : 120", ticket);
				Assert.Contains("2990000000019", ticket);
				Assert.Equal(impressions + 1, ctx.SqlQueryScalar("SELECT nb_impression FROM ligvte WHERE no_ligvte = " + _Vente.Vente, -1));

				string sansPrix = Imprime("TICKET_CAISSE_SANSPRIX_DEFAUT", () => _Port.PrintTicket(ctx, _Vente.Vente, true));
				Assert.StartsWith("TICKET_CAISSE_SANSPRIX_DEFAUT\n" + _Vente.Vente + "\n", sansPrix);
				// The ticket is also expected to leave an entry in the NF525 log file with the
				// sale's formatted document number.
				Assert.Contains("Numéro : " + Signature.FormatNF525DocumentNoInterne(_Vente.Vente), File.ReadAllText(ctx.Logs.NF525.FilePath));

				// le poste envoie le ticket par e-mail quand la vente le demande
				TOptionPrinterDriver email = new TOptionPrinterDriver { PrinterName = _Port.PrinterName, Email = true };
				// This overload takes the loaded sale instead of its number.
				email.PrintTicket(ctx, Vente(ctx), false);
				// Expects exactly one message to the member's address with a PDF attachment.
				// Another e-mail job on the same shared fixture would raise this count.
				Assert.Equal(1, ctx.SqlQueryScalar("SELECT COUNT(*) FROM umessage u JOIN umessage_attachement a ON a.no_umessage = u.no_umessage WHERE u.destinataires LIKE '%claire.martin@exemple.fr%' AND a.nom LIKE '%.pdf'", 0));
			}
		}

		[Fact]
		public void OuvertureDuTiroir()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				int ouvertures = ctx.SqlQueryScalar("SELECT COUNT(*) FROM ouverture_tiroir WHERE no_magasin = " + _Vente.Magasin, -1);
				// The drawer job still produces a PDF, named Untitled, and is expected to log one
				// opening for the shop.
				Imprime("Untitled", () => _Port.OpenTiroir(ctx));
				Assert.Equal(ouvertures + 1, ctx.SqlQueryScalar("SELECT COUNT(*) FROM ouverture_tiroir WHERE no_magasin = " + _Vente.Magasin, -1));
			}
		}

		[Fact]
		public void TicketDeCartePrePayee()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string ticket = Imprime("TICKET_CARTE_PREPAYEE_DEFAUT", () => _Port.TicketCartePrePayer(ctx, MetierCPCarte.LoadFromCPCarte(ctx, _Vente.CartePrePayee), Vente(ctx)));
				// 50 is the value of the prepaid card seeded in the fixture.
				Assert.Contains("valeur : 50", ticket);
				Assert.Contains("2980000000010", ticket);
			}
		}

		[Fact]
		public void TicketDeService()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string ticket = Imprime("TICKET_SERVICE_DEFAUT", () => _Port.TicketService(ctx, MetierTicketService.LoadFromTicketService(ctx, _Vente.TicketService), Vente(ctx),
					new[] { "Prêt samedi" }, new DateTime(2024, 3, 20), 2));
				Assert.Contains("titre : Retouche", ticket);
				Assert.Contains("Prêt samedi", ticket);
				// The date is formatted with the current culture's short date pattern, so the
				// expectation follows the culture the tests run under.
				Assert.Contains(string.Format("datepre : {0:d}", new DateTime(2024, 3, 20)), ticket);
			}
		}

		[Fact]
		public void BandeDeCaisse()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
				Assert.StartsWith("BANDE_CAISSE_DEFAUT\n" + _Vente.Vente + "\n", Imprime("BANDE_CAISSE_DEFAUT", () => _Port.PrintBandeCaisse(ctx, Vente(ctx))));
		}

		[Fact]
		public void Cheque()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string cheque = Imprime("CHEQUE_CAISSE_DEFAUT", () => _Port.PrintCheque(ctx, new OptionCheque { Date = new DateTime(2024, 3, 15), Montant = 123.45m, OrdreCheque = "Polaris SARL", Ville = "Lyon" }));
				Assert.Contains("montant : 123.45", cheque);
				Assert.Contains("ordre : Polaris SARL", cheque);
				Assert.Contains("ville : Lyon", cheque);
			}
		}

		[Fact]
		public void RapportZ()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string z = Imprime("BrouillardCaisse", () => _Port.PrintZ(ctx, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), new List<string> { _Vente.Magasin.ToString() }, false, 1, 3, true, false, true));
				Assert.Contains("options : Caisse, Remise_Banque", z);
				Assert.Contains("date_deb : 01/03/2024", z);
				Assert.Contains("mags : " + _Vente.Magasin, z);
			}
		}

		[Fact]
		public void LignesDeJournal()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
				Assert.Contains("listlog : Ouverture caisse 1, Fond 150", Imprime("LOGBAND_DEFAUT", () => _Port.PrintLogBand(ctx, new List<string> { "Ouverture caisse 1", "Fond 150" })));
		}

		[Fact]
		public void BonsAvoirEtCadeau()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string avoir = Imprime("BON_CAISSE_DEFAUT", () => _Port.PrintBon(ctx, MetierBon.LoadFromBon(ctx, _Vente.Avoir), _Vente.Magasin.ToString()));
				Assert.Contains("AVOIR", avoir);
				// Expects the credit note's print count to be 1 after this print, so no other test
				// in this class may print it.
				Assert.Equal(1, ctx.SqlQueryScalar("SELECT nb_impression FROM bon WHERE no_bon = " + _Vente.Avoir, -1));
				string cadeau = Imprime("BON_CAISSE_DEFAUT", () => _Port.PrintBon(ctx, MetierBon.LoadFromBon(ctx, _Vente.BonCadeau), _Vente.Magasin.ToString()));
				// The title and footer are expected to come from the gift-voucher parameters of
				// the cashier profile.
				Assert.Contains("BON CADEAU", cadeau);
				Assert.Contains("Offert par Polaris", cadeau);
			}
		}

		[Fact]
		public void BordereauDeChequeDiffere()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string bordereau = Imprime("BON_CHEQUEDIFF_CAISSE_DEFAUT", () => _Port.PrintBonCD(ctx, _Vente.ChequeDiffere));
				// The date is the one set on the deferred cheque in the fixture, and the name is
				// the card holder's surname on the sale.
				Assert.Contains(string.Format("date_diff : {0:d}", new DateTime(2024, 4, 15)), bordereau);
				Assert.Contains("Martin", bordereau);
			}
		}

		[Fact]
		public void BordereauxDeSaisieCodeBarre()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				OptionSaisieBarre saisie = new OptionSaisieBarre { TypeSaisie = TypeSaisie.Inventaire, No_Entetes = new List<string> { "41", "42" } };
				// Each entry type prints under its own report, with the header numbers one per
				// line after the name. Transfer slips are expected to throw
				// NotImplementedException here.
				Assert.StartsWith("SAISIE_BARRE_INV_CAISSE_DEFAUT\n41\n42\n", Imprime("SAISIE_BARRE_INV_CAISSE_DEFAUT", () => _Port.PrintSaisieBarre(ctx, saisie)));
				saisie.TypeSaisie = TypeSaisie.ChangementPrix;
				Assert.StartsWith("SAISIE_BARRE_PRIX_CAISSE_DEFAUT\n41\n42\n", Imprime("SAISIE_BARRE_PRIX_CAISSE_DEFAUT", () => _Port.PrintSaisieBarre(ctx, saisie)));
				saisie.TypeSaisie = TypeSaisie.BonTransfert;
				Assert.Throws<NotImplementedException>(() => _Port.PrintSaisieBarre(ctx, saisie));
			}
		}

		[Fact]
		public void EditionDesVentes()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string edition = Imprime("VENTES_CAISSE_DEFAUT", () => _Port.EditionDesVente(ctx, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), new List<string> { _Vente.Magasin.ToString() },
					true, 1, 1, true, false, DateTime.MinValue, DateTime.MinValue, false, 0, 0));
				Assert.Contains(string.Format("date_fin : {0:d}", new DateTime(2024, 3, 31)), edition);
				Assert.Contains(_Vente.Magasin.ToString(), edition);
			}
		}

		[Fact]
		public void TicketArticleDefectueux()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				string ticket = Imprime("MSG_DEFECTUEUX_CAISSE_DEFAUT", () => _Port.MessageDefectueur(ctx, "Couture décousue", ""));
				Assert.Contains("Couture décousue", ticket);
				Assert.Contains(": 0", ticket);
			}
		}

		[Fact]
		public void TicketDEssai()
		{
			// The expected second line is the text of the query that picks the most recent sale,
			// not a sale number.
			using (ContexteReplicateur ctx = _Vente.Contexte())
				Assert.StartsWith("TICKET_CAISSE_DEFAUT\nSELECT no_ligvte FROM ligvte ORDER BY no_ligvte DESC LIMIT 1\n", Imprime("TICKET_CAISSE_DEFAUT", () => _Port.TestImpressionTicket(ctx)));
		}

		[Fact]
		public void TicketDeTransfert()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
				Assert.StartsWith("TRANSFERT_TICKET_DEFAUT\n77\n", Imprime("TRANSFERT_TICKET_DEFAUT", () => _Port.ImpressionTransfert(ctx, new OptionSaisieBarre { TypeSaisie = TypeSaisie.Transfert, No_Entetes = new List<string> { "77" } })));
		}

		[Fact]
		public void DocumentsDeDevisEtDeReservation()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				Dictionary<TypeCdeClient, List<string>> documents = new Dictionary<TypeCdeClient, List<string>> { { TypeCdeClient.Devis, new List<string> { "5" } }, { TypeCdeClient.Reservation, new List<string> { "6", "7" } } };
				// The returned formatter is expected to hold one document per dictionary entry, in
				// insertion order, each with its report name first and then its document numbers.
				CustomReports.CustomReportFormater formater = _Port.ImpressionReservation(ctx, documents);
				Assert.Equal(new[] { "BON_DEVIS_CLIENT|5", "BON_RESERVATION_CLIENT|6|7" }, formater.Documents.Select(d => string.Join("|", d.Lignes)));

				// imprimés en ticket quand le poste le demande
				ctx.SqlQueryScalar("INSERT INTO params_utilisateur (no_profil, cle, valeur) VALUES (" + _Vente.Profil + ", 'ImpreReservationTicket', 'true') RETURNING 1", 0);
				try
				{
					// With ImpreReservationTicket set for the profile, the reservation is expected
					// as a ticket PDF under its own report name.
					Assert.StartsWith("BON_RESERVATION_CLIENT_TICKET\n6\n7\n", Imprime("BON_RESERVATION_CLIENT_TICKET", () => _Port.ImpressionReservation(ctx, documents)));
				}
				finally
				{
					// Removing the parameter in finally means a failed assertion cannot leave the
					// other tests on this shared fixture printing reservations as tickets.
					ctx.SqlQueryScalar("DELETE FROM params_utilisateur WHERE cle = 'ImpreReservationTicket' AND no_profil = " + _Vente.Profil + " RETURNING 1", 0);
				}
			}
		}
	}
}
