/*
 * Turns a print job's arguments into ticket text and sends it to the USB ticket printer as a
 * single byte array. Print builds the text and hands each argument to Ecrit, which picks a line
 * format by the argument's runtime type. Print then wraps the encoded text between printer control
 * bytes and writes it to Port. Sales and vouchers read their details from the database through the
 * business context given to Print. Port must be set before Print is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Port.Params;
using ralrifen_GestionStock.Metier.Mouvement;
using ralrifen_Ventes;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace Port.Editions
{
	/// <summary>
	/// Éditeur des imprimantes de tickets USB (ESC/POS) : écrit en texte chaque argument du travail (une vente : ses
	/// lignes et son total, sans les prix pour un ticket sans prix ; une carte pré-payée, un service, un chèque, un bon,
	/// un chèque différé, des numéros de bons, des lignes, des critères oui/non…) ; sans argument, un ticket d'essai ; puis avance le papier et le coupe.
	/// </summary>
	public class EditionTicketUSB : IEditPort
	{
		/// <summary>
		/// The encoding is static and shared by every instance, and it must match the code page
		/// selected by the prefix bytes written in Print.
		/// </summary>
		private static readonly Encoding _Encodage = Encoding.GetEncoding(858);

		public IPort Port { get; set; }

		public void Print(ContexteMetier ctx, object[] args)
		{
			StringBuilder texte = new StringBuilder();
			// Without prices only when the first argument is a sale and the second is the boolean
			// true. For example, {vente, true} prints the sale's lines without prices, while
			// {vente, false} prints them with prices and the total.
			bool sansPrix = args.Length > 1 && args[0] is MetierDebit && args[1] is bool && (bool)args[1];
			// With no argument the loop below does nothing, so the ticket holds only this test
			// line.
			if (args.Length == 0)
				texte.AppendLine(LoadResources.LoadPack.Translate("Essai d'impression"));
			// When the first argument is not a sale, boolean arguments do reach Ecrit and print as
			// Oui or Non.
			foreach (object arg in args)
				if (!(arg is bool) || !(args[0] is MetierDebit))	// sans prix, physique : les options du ticket de vente ne s'impriment pas
					Ecrit(ctx, texte, arg, sansPrix);
			List<byte> octets = new List<byte> { 0x1B, 0x40, 0x1B, 0x74, 19 };	// initialisation, page de code PC858
			octets.AddRange(_Encodage.GetBytes(texte.ToString()));
			octets.AddRange(new byte[] { 0x1B, 0x64, 4, 0x1D, 0x56, 1 });		// avance de 4 lignes, coupe
			Port.Write(octets.ToArray());
		}

		/// <summary>
		/// Types are tested in this order and the first match writes. An argument of any other
		/// type, or null, adds nothing to the ticket.
		/// </summary>
		private static void Ecrit(ContexteMetier ctx, StringBuilder texte, object arg, bool sansPrix)
		{
			// Amounts and dates use the interface culture, so decimals come out with a comma.
			CultureInfo fr = LoadResources.LoadPack.CurrentCulture;
			if (arg is MetierDebit vente)
			{
				texte.AppendLine(LoadResources.LoadPack.StringFormat("Vente n°{0}", vente.GetLigVteNoLigVte()));
				// The total is the sum of the pvt column over the lines read, not a total stored
				// on the sale. Two lines with pvt 12.50 and 7.00 give TOTAL 19,50.
				decimal total = 0;
				ctx.SQLReader("SELECT code, qte, pvuttc, pvt FROM detvte WHERE quarantaine = 0 AND no_ligvte = " + vente.GetLigVteNoLigVte() + " ORDER BY no_detvte", r =>
				{
					total += r.DataReader.GetDecimal(3);
					// The code is left-aligned in 20 characters and the line amount right-aligned
					// in 9. For code ABC, quantity 2, unit price 3.5 and amount 7, the line is ABC
					// padded to 20, then "2 x 3,50", then "7,00" padded to 9.
					texte.AppendLine(sansPrix ? string.Format(fr, "{0,-20} x{1}", r.DataReader.GetString(0), r.DataReader.GetInt32(1))
						: string.Format(fr, "{0,-20} {1} x {2:0.00} {3,9:0.00}", r.DataReader.GetString(0), r.DataReader.GetInt32(1), r.DataReader.GetDecimal(2), r.DataReader.GetDecimal(3)));
				});
				// The total is still summed without prices, but it is not printed.
				if (!sansPrix)
					texte.AppendLine(string.Format(fr, "{0,-30} {1,9:0.00}", LoadResources.LoadPack.Translate("TOTAL"), total));
			}
			else if (arg is MetierCPCarte carte)
				texte.AppendLine(string.Format(fr, LoadResources.LoadPack.Translate("Carte pré-payée {0} : {1:0.00}, valable du {2:d} au {3:d}"), carte.GetCodeCode(), carte.GetCPCarteValeur(), carte.GetCPCarteDateDepart(), carte.GetCPCarteDateValidite()));
			else if (arg is MetierTicketService service)
				texte.AppendLine(service.InfoService.Titre).AppendLine(service.InfoService.TextTicket);
			else if (arg is OptionCheque cheque)
				texte.AppendLine(string.Format(fr, LoadResources.LoadPack.Translate("Chèque de {0:0.00} à l'ordre de {1}, à {2}, le {3:d}"), cheque.Montant, cheque.OrdreCheque, cheque.Ville, cheque.Date));
			else if (arg is MetierBon bon)
			{
				texte.AppendLine(LoadResources.LoadPack.StringFormat("{0} n°{1}", EnumDescription.ReturnDescription(bon.GetBonTypeBon()), bon.GetBonNoBon()));
				// Each row read adds one line with the voucher's amount and its linked code.
				ctx.SQLReader("SELECT b.montant, c.code FROM bon AS b LEFT JOIN code AS c ON (c.no_code = b.no_code) WHERE b.no_bon = " + bon.GetBonNoBon(), r =>
					texte.AppendLine(string.Format(fr, LoadResources.LoadPack.Translate("Montant : {0:0.00}, code : {1}"), r.DataReader.GetDecimal(0), r.DataReader.GetString(1))));
			}
			else if (arg is MetierDebit.ModReg reglement)
				texte.AppendLine(string.Format(fr, LoadResources.LoadPack.Translate("Chèque différé de {0:0.00} encaissé le {1:d}"), reglement.Rg, reglement.Date_Dif));
			else if (arg is OptionSaisieBarre saisie)
				texte.AppendLine(LoadResources.LoadPack.StringFormat("{0} : {1}", EnumDescription.ReturnDescription(saisie.TypeSaisie), string.Join(", ", saisie.No_Entetes)));
			else if (arg is Dictionary<TypeCdeClient, List<string>> documents)
				foreach (KeyValuePair<TypeCdeClient, List<string>> type in documents)
					texte.AppendLine(string.Format("{0} : {1}", EnumDescription.ReturnDescription(type.Key), string.Join(", ", type.Value)));
			else if (arg is IEnumerable<string> lignes && !(arg is string))
				foreach (string ligne in lignes)
					texte.AppendLine(ligne);
			else if (arg is bool oui)
				texte.AppendLine(LoadResources.LoadPack.Translate(oui ? "Oui" : "Non"));
			else if (arg is DateTime date)
				texte.AppendLine(date.ToString("g", fr));
			else if (arg is string || arg is long || arg is int || arg is decimal)
				texte.AppendLine(Convert.ToString(arg, fr));
		}
	}
}
