/*
 * Runs the till jobs through a USB port and checks the exact bytes or text written to the device
 * file that the port opens from USB.Dossier. The constructor runs for each test: it points
 * USB.Dossier at a new temp folder and creates the device named in DiversUSB. Imprime empties that
 * file, runs the job in a cashier context, and decodes what was written with code page 858. The
 * expected texts use French number formats and the values seeded by VenteDeCaisse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Port;
using ralrifen_GestionStock.Metier.Mouvement;
using ralrifen_Ventes;
using RepCommon;
using RepGestionBase;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Les travaux du poste sur une imprimante USB (le fichier de l'appareil), par les éditeurs du port USB.
	/// </summary>
	[Collection("Serveur")]
	public class PortUSBTests : IClassFixture<VenteDeCaisse>
	{
		private readonly VenteDeCaisse _Vente;
		/// <summary>
		/// The part after "NEXT:" names the device file looked up in USB.Dossier, created below as
		/// TM-T20. The last test shows that a missing file is reported as an unplugged device.
		/// </summary>
		private readonly TOptionUSB _Port = new TOptionUSB { DiversUSB = "NEXT:TM-T20" };
		private readonly string _Appareil;

		public PortUSBTests(VenteDeCaisse vente)
		{
			_Vente = vente;
			USB.Dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "polaris-usb-" + Guid.NewGuid().ToString("N"))).FullName;
			_Appareil = Path.Combine(USB.Dossier, "TM-T20");
			File.WriteAllBytes(_Appareil, new byte[0]);
		}

		/// <summary>
		/// Lance le travail et rend ce qu'il a écrit sur l'appareil, en texte (page de code PC858).
		/// </summary>
		private string Imprime(Action<ContexteReplicateur> travail)
		{
			// The file is emptied first so the result holds only this job's output.
			File.WriteAllBytes(_Appareil, new byte[0]);
			using (ContexteReplicateur ctx = _Vente.Contexte())
				travail(ctx);
			return Encoding.GetEncoding(858).GetString(File.ReadAllBytes(_Appareil));
		}

		private MetierDebit Vente(ContexteMetier ctx)
		{
			return MetierDebit.LoadLigVte(ctx, _Vente.Vente, true, true);
		}

		[Fact]
		public void TicketDeVenteAvecSesLignesEtSonTotal()
		{
			string ticket = Imprime(ctx => _Port.PrintTicket(ctx, _Vente.Vente, false));
			Assert.StartsWith("\u001B@\u001Bt\u0013Vente n°" + _Vente.Vente, ticket);
			// The columns are code, quantity × unit price, and line total. 2 × 25,00 = 50,00 and 1
			// × 30,00 = 30,00 add up to the 80,00 total.
			Assert.Contains("CHEM01-M             2 x 25,00     50,00", ticket);
			Assert.Contains("CHEM01-L             1 x 30,00     30,00", ticket);
			Assert.Contains("TOTAL                              80,00", ticket);
			// The ticket is expected to start and end with fixed control sequences, the same ones
			// the test print checks in full.
			Assert.EndsWith("\u001Bd\u0004\u001DV\u0001", ticket);

			string sansPrix = Imprime(ctx => _Port.PrintTicket(ctx, _Vente.Vente, true));
			// Without prices only the quantity follows the code, and no total is printed.
			Assert.Contains("CHEM01-M             x2", sansPrix);
			Assert.DoesNotContain("TOTAL", sansPrix);
		}

		[Fact]
		public void OuvertureDuTiroir()
		{
			using (ContexteReplicateur ctx = _Vente.Contexte())
			{
				int ouvertures = ctx.SqlQueryScalar("SELECT COUNT(*) FROM ouverture_tiroir WHERE no_magasin = " + _Vente.Magasin, -1);
				// The file is emptied by hand because this test calls the port directly, in its
				// own context, rather than through Imprime.
				File.WriteAllBytes(_Appareil, new byte[0]);
				_Port.OpenTiroir(ctx);
				Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, File.ReadAllBytes(_Appareil));
				Assert.Equal(ouvertures + 1, ctx.SqlQueryScalar("SELECT COUNT(*) FROM ouverture_tiroir WHERE no_magasin = " + _Vente.Magasin, -1));
			}
		}

		[Fact]
		public void TicketsDeCartePrePayeeEtDeService()
		{
			Assert.Contains("Carte pré-payée 2980000000010 : 50,00, valable du 15/03/2024 au 15/03/2025",
				Imprime(ctx => _Port.TicketCartePrePayer(ctx, MetierCPCarte.LoadFromCPCarte(ctx, _Vente.CartePrePayee), Vente(ctx))));
			string service = Imprime(ctx => _Port.TicketService(ctx, MetierTicketService.LoadFromTicketService(ctx, _Vente.TicketService), Vente(ctx), new[] { "Prêt samedi" }, null, 1));
			// Removing every CR and then turning each LF into CR LF makes the comparison work with
			// either line ending: "a\r\nb" and "a\nb" both become "a\r\nb".
			Assert.Contains("Retouche\r\nOurlet à retirer en magasin", service.Replace("\r", "").Replace("\n", "\r\n"));
			Assert.Contains("Prêt samedi", service);
		}

		[Fact]
		public void BandeDeCaisseChequeEtChequeDiffere()
		{
			Assert.Contains("TOTAL", Imprime(ctx => _Port.PrintBandeCaisse(ctx, Vente(ctx))));
			Assert.Contains("Chèque de 123,45 à l'ordre de Polaris SARL, à Lyon, le 15/03/2024",
				Imprime(ctx => _Port.PrintCheque(ctx, new OptionCheque { Date = new DateTime(2024, 3, 15), Montant = 123.45m, OrdreCheque = "Polaris SARL", Ville = "Lyon" })));
			// 40,00 is the cheque payment of the fixture sale.
			Assert.Contains("Chèque différé de 40,00 encaissé le 15/04/2024", Imprime(ctx => _Port.PrintBonCD(ctx, _Vente.ChequeDiffere)));
		}

		[Fact]
		public void RapportZEtJournal()
		{
			string z = Imprime(ctx => _Port.PrintZ(ctx, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), new List<string> { "LYON" }, true, 1, 2, false, false, false, true));
			// Each parameter is printed on its own line: the two dates with times, the shop, then
			// true, 1, 2, false, false, false, true as Oui, 1, 2, Non, Non, Non, Oui.
			Assert.Contains("01/03/2024 00:00\r\n31/03/2024 00:00\r\nLYON\r\nOui\r\n1\r\n2\r\nNon\r\nNon\r\nNon\r\nOui\r\n", z.Replace("\r", "").Replace("\n", "\r\n"));
			Assert.Contains("Ouverture caisse 1", Imprime(ctx => _Port.PrintLogBand(ctx, "Ouverture caisse 1")));
		}

		[Fact]
		public void BonEtSaisiesCodeBarre()
		{
			string avoir = Imprime(ctx => _Port.PrintBon(ctx, MetierBon.LoadFromBon(ctx, _Vente.Avoir), _Vente.Magasin.ToString()));
			Assert.Contains("n°" + _Vente.Avoir, avoir);
			// 18,50 and BON-AVOIR-1 are the fixture's credit-note amount and code.
			Assert.Contains("Montant : 18,50, code : BON-AVOIR-1", avoir);
			Assert.Contains("41, 42", Imprime(ctx => _Port.PrintSaisieBarre(ctx, new OptionSaisieBarre { TypeSaisie = TypeSaisie.Inventaire, No_Entetes = new List<string> { "41", "42" } })));
			Assert.Contains("77", Imprime(ctx => _Port.ImpressionTransfert(ctx, new OptionSaisieBarre { TypeSaisie = TypeSaisie.Transfert, No_Entetes = new List<string> { "77" } })));
		}

		[Fact]
		public void EditionDesVentesDefectueuxEtEssai()
		{
			// As with the Z report, the arguments LYON, true, 1, 1, true, false come out as LYON,
			// Oui, 1, 1, Oui, Non.
			Assert.Contains("LYON\r\nOui\r\n1\r\n1\r\nOui\r\nNon", Imprime(ctx => _Port.EditionDesVente(ctx, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), new List<string> { "LYON" }, true, 1, 1, true, false, DateTime.MinValue, DateTime.MinValue, false, 0, 0)).Replace("\r", "").Replace("\n", "\r\n"));
			Assert.Contains("Couture décousue\r\nA12", Imprime(ctx => _Port.MessageDefectueur(ctx, "Couture décousue", "A12")).Replace("\r", "").Replace("\n", "\r\n"));
			Assert.Equal("\u001B@\u001Bt\u0013Essai d'impression" + Environment.NewLine + "\u001Bd\u0004\u001DV\u0001", Imprime(ctx => _Port.TestImpressionTicket(ctx)));
		}

		[Fact]
		public void DocumentsDeReservationEnTicket()
		{
			// The parameter is set and removed through contexts of their own because Imprime opens
			// a separate context for the job. The finally block keeps the parameter from leaking
			// into the other tests.
			using (ContexteReplicateur ctx = _Vente.Contexte())
				ctx.SqlQueryScalar("INSERT INTO params_utilisateur (no_profil, cle, valeur) VALUES (" + _Vente.Profil + ", 'ImpreReservationTicket', 'true') RETURNING 1", 0);
			try
			{
				Assert.Contains("Réservation : 6, 7", Imprime(ctx => _Port.ImpressionReservation(ctx, new Dictionary<TypeCdeClient, List<string>> { { TypeCdeClient.Reservation, new List<string> { "6", "7" } } })));
			}
			finally
			{
				using (ContexteReplicateur ctx = _Vente.Contexte())
					ctx.SqlQueryScalar("DELETE FROM params_utilisateur WHERE cle = 'ImpreReservationTicket' AND no_profil = " + _Vente.Profil + " RETURNING 1", 0);
			}
		}

		[Fact]
		public void EtiquettesEltron()
		{
			// The whole label output is compared exactly, and the card number appears in it.
			Assert.Equal("\nN\nq406\nA20,20,0,3,1,1,N,\"Carte interne\"\nB20,60,0,1,2,4,80,B,\"2980000000010\"\nP1\n", Imprime(ctx => _Port.PrintEtiquetteCarteInterne(ctx, "2980000000010")));
			Assert.Contains("B20,60,0,1,2,4,80,B,\"0000000000000\"", Imprime(ctx => _Port.TestImpressionEltron(ctx)));
			// With empty options, the label is expected to carry the option type's name as its
			// text.
			Assert.Contains("\"OptionClients\"\nP1", Imprime(ctx => _Port.PrintEtiquetteClient(ctx, new OptionClients())));
			Assert.Contains("\"OptionBons\"\nP1", Imprime(ctx => _Port.PrintEtiquetteBon(ctx, new OptionBons())));
		}

		[Fact]
		public void UnAppareilDebrancheFaitEchouerLeTravail()
		{
			// A device whose file is absent from USB.Dossier is expected to fail with an
			// IOException naming the device.
			TOptionUSB debranche = new TOptionUSB { DiversUSB = "NEXT:ABSENT" };
			using (ContexteReplicateur ctx = _Vente.Contexte())
				Assert.Equal("Le périphérique USB NEXT:ABSENT n'est pas branché", Assert.Throws<IOException>(() => debranche.PrintLogBand(ctx, "essai")).Message);
		}
	}
}
