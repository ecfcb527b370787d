/*
 * Drives a Windows printer named by the user for the till's documents: receipts, prepaid-card and
 * service tickets, vouchers, deferred-cheque slips, cheques, Z reports, barcode-entry sheets and
 * order documents. Param lets the user pick an installed printer and an email flag, and the
 * SelectionChanged handler stores both in PrinterName and Email. Most print methods fill a
 * CustomReportOptions bag, build a named CustomReport and print it on PrinterName. When Email is
 * on and the sale accepts email, several methods first try to mail the report as a PDF to the card
 * holder. They print on paper only if that send did not complete.
 */
namespace Port
{
    using CustomReports;
    using EditionsSpec;
    using EditionsSpec.Brouillard;
    using LienSGBDM;
    using LoadResources;
    using ManagedReports.Cron;
    using Filters;
    using Parametre;
    using ralrifen_Clients;
    using ralrifen_GestionStock.Metier.Mouvement;
    using ralrifen_GestionStock.Metier.Vente;
    using norroZo.IMail;
    using ralrifen_Ventes;
    using ralrifen_Ventes.Metier;
    using PdfSharp.Drawing;
    using Port.Params;
    using RepCommon;
    using RepGestionBase;
    using RepGestionBase.Utilitaire.IMessage;
    using RepGestionSQL;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using TemplateObjet;
    using TemplateObjet.API;
    using VReport;

    /// <summary>
    /// Serializable port option; its two public fields are the whole saved configuration.
    /// </summary>
    [Serializable]
    public class TOptionPrinterDriver : TOptionPort
    {
        /// <summary>
        /// When true, tickets tied to a sale that accepts email are mailed as PDF instead of
        /// printed, and IsVirtuel reports the port as virtual.
        /// </summary>
        public bool Email;
        /// <summary>
        /// "Aucune" is the value while no printer has been chosen; Param does not preselect
        /// anything while it holds this value.
        /// </summary>
        public string PrinterName = "Aucune";

        public TOptionPrinterDriver()
        {
            // Marks the option as a printer port for the base class.
            base.TypeDePort = Port.TypeDePort.Printer;
        }

        public override IPort CreatePort()
        {
            return null;
        }

        public override bool IsParametrage =>
            true;

        /// <summary>
        /// Virtual exactly when the email option is on, so a printer-only setup is a physical port.
        /// </summary>
        public override bool IsVirtuel =>
            Email;

        public override string ParamToString()
        {
            // Builds a label such as "Imprimante Windows Caisse1 + Email"; the suffix is empty
            // when Email is false.
            return LoadPack.StringFormat("Imprimante Windows {0}{1}", new object[] { this.PrinterName, this.Email ? " + Email" : "" });
        }

        /// <summary>
        /// Opens the printer chooser owned by Parent; nothing is stored here, the choice arrives
        /// later through browse_SelectionChanged.
        /// </summary>
        public override void Param(Form Parent)
        {
            SaisieParamDriver browse = new SaisieParamDriver(LoadPack.Translate("Choisissez une imprimante à utiliser"));
            List<Tuple<string, object>> imprimantes = new List<Tuple<string, object>>();
            // Each installed Windows printer name is used both as the shown label and as the
            // value, so Item2 of a selection is the printer name itself.
            foreach (string imprimante in PrinterSettings.InstalledPrinters)
            {
                imprimantes.Add(new Tuple<string, object>(imprimante, imprimante));
            }
            browse.Liste = imprimantes;
            // Preselects the current printer only when one has been chosen; with the sentinel the
            // list starts with no selection.
            if (this.PrinterName != "Aucune")
            {
                browse.Selected = new Tuple<string, object>(this.PrinterName, this.PrinterName);
            }
            browse.Email = this.Email;
            browse.SelectionChanged += new EventHandler(this.browse_SelectionChanged);
            browse.ApresParentReactive += new EventHandler(this.browse_ApresParentReactive);
            // Both handlers are attached before showing, so the first selection change is already
            // captured.
            browse.ShowOwned(Parent);
        }

        /// <summary>
        /// Forwards the dialog's reactivation of its parent to the base class event.
        /// </summary>
        private void browse_ApresParentReactive(object sender, EventArgs e)
        {
            base.OnApresParentReactive();
        }

        public override TypePortParam TypePortParam =>
            TypePortParam.Printer;

        /// <summary>
        /// Copies the chooser's current printer and email flag into this option each time the
        /// selection changes; Selected is cast back to the printer name stored in Param.
        /// </summary>
        private void browse_SelectionChanged(object sender, EventArgs e)
        {
            SaisieParamDriver browse = (SaisieParamDriver) sender;
            this.PrinterName = (string) browse.Selected.Item2;
            this.Email = browse.Email;
        }

        /// <summary>
        /// Prints or mails the receipt for one sale line; a null line id does nothing.
        /// </summary>
        protected override void PrintTicketCode(ContexteMetier ContexteMetier, long? no_ligvte, bool SansPrix, bool ForcePhysique = false)
        {
            if (no_ligvte == null)
            {
                return;
            }
            CustomReport report = null;
            // Loads the sale for the line; the report name, loyalty options and email decision all
            // come from this debit.
            MetierDebit debit = MetierDebit.LoadLigVte(ContexteMetier, no_ligvte.Value, true, true);
            if (!SansPrix)
            {
                // The template name is the base name plus a country suffix from the store's
                // country, so each country can have its own receipt; the store country must have a
                // value here.
                report = new CustomReport(ContexteMetier, "TICKET_CAISSE_DEFAUT" + MetierFacture.GetPaysNomFacture(debit.MetierJourneeVente.GetPaysMagasin().Value));
            }
            else
            {
                report = new CustomReport(ContexteMetier, "TICKET_CAISSE_SANSPRIX_DEFAUT" + MetierFacture.GetPaysNomFacture(debit.MetierJourneeVente.GetPaysMagasin().Value));
            }
            bool envoye = false;
            CustomReportOptions options = new CustomReportOptions();
            // Loyalty-card sales get the remaining points at the sale date and the loyalty text;
            // other sales get 0 points and an empty text so the report always finds both keys.
            if (debit.IsCarte())
            {
                options.Set("point", debit.MetierCarteClient.GetMetaCartePointFlottantRestant(debit.MetierJourneeVente.GetEntVteDateVte()));
                // Line breaks in the loyalty text are turned into '§' so the option holds a single
                // line.
                options.Set("messagefid", debit.GetTextTicketFidelite(debit.MetierJourneeVente.GetNumberFormatInfo(null)).Replace('\n', '§'));
            }
            else
            {
                options.Set("point", 0);
                options.Set("messagefid", "");
            }
            // Mail is tried only when the port has Email on, the caller did not force paper, and
            // the sale is flagged for email; otherwise envoye stays false and the ticket prints.
            if ((this.Email && !ForcePhysique) && debit.IsPostEMail)
            {
                try
                {
                    // Page rectangle of 80 by 113 used when rendering the PDF attachment; the same
                    // size is used by every mailed ticket in this class.
                    XRect taillePage = new XRect {
                        Height = 113.0,
                        Width = 80.0
                    };
                    UMessage message = new UMessage {
                        BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF
                    };
                    if (SansPrix)
                    {
                        // A gift receipt without prices gets its own subject; {0:d} is the sale
                        // date as a short date and {1} the store name.
                        message.Subject = LoadPack.StringFormat("Votre ticket à donner avec votre cadeau de {1} du {0:d}", debit.MetierJourneeVente.GetEntVteDateVte(), debit.MetierJourneeVente.GetNomMagasin());
                    }
                    else
                    {
                        message.Subject = LoadPack.StringFormat("Votre ticket de {1} du {0:d}", debit.MetierJourneeVente.GetEntVteDateVte(), debit.MetierJourneeVente.GetNomMagasin());
                    }
                    // The receipt goes to the card holder's first email address.
                    message.AddRecipient(debit.MetierCarteClient.GetMembreMail1());
                    // Renders the report to a PDF file keyed by the line id and attaches it as
                    // ".pdf" without zipping, named after the subject.
                    message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(ContexteMetier, null, options, taillePage, true, debit.GetModeEcole().Value, new string[] { no_ligvte?.ToString() }), message.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                    message.Send(ContexteMetier, "{{mag}}");
                    // Set only after Send returns, so any failure in building, attaching or
                    // sending leaves it false.
                    envoye = true;
                }
                catch (Exception exception)
                {
                    // A failed send is only logged as a warning; the paper fallback below still
                    // prints the ticket.
                    ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket", new object[] { exception });
                }
            }
            if (!envoye)
            {
                // Paper path, also reached after a failed email: renders the same report with the
                // same options and prints it on PrinterName.
                report.BuildAndRender(ContexteMetier, null, options, null, debit.GetModeEcole().Value, new string[] { no_ligvte?.ToString() }).Print(this.PrinterName);
            }
        }

        public override void PrintFacturette(ContexteMetier Source, MetierDebit MetierDebit, MetierFacture MetierFacture)
        {
            throw new Exception("En cours de Développement ");
        }

        /// <summary>
        /// Overload by sale: passes the sale's line id to the id-based version, so a sale without a
        /// line id prints nothing.
        /// </summary>
        protected override void PrintTicketCode(ContexteMetier Source, MetierDebit MetierDebit, bool SansPrix, bool ForcePhysique = false)
        {
            this.PrintTicketCode(Source, MetierDebit.GetLigVteNoLigVte(), SansPrix, ForcePhysique);
        }

        /// <summary>
        /// Prints or mails the ticket for a prepaid card, keyed by the card number.
        /// </summary>
        public override void TicketCartePrePayer(ContexteMetier ContexteMetier, MetierCPCarte MetierCPCarte, MetierDebit MetierDebit)
        {
            CustomReport report = new CustomReport(ContexteMetier, "TICKET_CARTE_PREPAYEE_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            options.Set("valeur", MetierCPCarte.GetCPCarteValeur());
            // Validity and start dates are passed as short-date text, not as DateTime values.
            options.Set("date_validite", $"{MetierCPCarte.GetCPCarteDateValidite():d}");
            options.Set("date_depart", $"{MetierCPCarte.GetCPCarteDateDepart():d}");
            options.Set("code_barre", MetierCPCarte.GetCodeCode());
            bool envoye = false;
            // Mailing needs a sale: with a null MetierDebit the ticket always goes to paper.
            if ((this.Email && (MetierDebit != null)) && MetierDebit.IsPostEMail)
            {
                try
                {
                    XRect taillePage = new XRect {
                        Height = 113.0,
                        Width = 80.0
                    };
                    UMessage message = new UMessage {
                        BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                        Subject = LoadPack.StringFormat("Votre ticket de carte pré-payée de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin())
                    };
                    message.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                    message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(ContexteMetier, null, options, taillePage, true, false, new string[] { MetierCPCarte.GetCPCarteNoCPCarte()?.ToString() }), message.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                    message.Send(ContexteMetier, "{{mag}}");
                    envoye = true;
                }
                catch (Exception exception)
                {
                    ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail carte pre-payée", new object[] { exception });
                }
            }
            // Prints on paper when email was not wanted or the send failed.
            if (!envoye)
            {
                report.BuildAndRender(ContexteMetier, null, options, null, false, new string[] { MetierCPCarte.GetCPCarteNoCPCarte()?.ToString() }).Print(this.PrinterName);
            }
        }

        /// <summary>
        /// Prints or mails a service ticket keyed by the sale line id; nothing happens when the
        /// sale has no line id.
        /// </summary>
        public override void TicketService(ContexteMetier ContexteMetier, MetierTicketService MetierTicketService, MetierDebit MetierDebit, string[] Message, DateTime? DatePrevisionnel, int CptPrint, long? code = null)
        {
            if (MetierDebit.GetLigVteNoLigVte() != null)
            {
                CustomReport report = new CustomReport(ContexteMetier, "TICKET_SERVICE_DEFAUT");
                CustomReportOptions options = new CustomReportOptions();
                options.Set("message", Message);
                options.Set("titre", MetierTicketService.InfoService.Titre);
                options.Set("texte", MetierTicketService.InfoService.TextTicket);
                // A missing planned date becomes an empty string, and a missing code becomes 0L,
                // so the report always gets both keys.
                options.Set("datepre", (DatePrevisionnel == null) ? "" : $"{DatePrevisionnel.Value:d}");
                options.Set("code", (code == null) ? 0L : code.Value);
                // Adds member identity and first card code when the sale is on a loyalty card.
                this._InfoMembreToCustomReportOptions(MetierDebit, ref options);
                bool envoye = false;
                // Only the first copy (CptPrint == 1) can be mailed; later copies of the same
                // ticket always go to paper.
                if ((((this.Email && (MetierDebit != null)) && (CptPrint == 1)) && MetierDebit.IsPostEMail))
                {
                    try
                    {
                        XRect taillePage = new XRect {
                            Height = 113.0,
                            Width = 80.0
                        };
                        UMessage message = new UMessage {
                            BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                            Subject = LoadPack.StringFormat("Votre ticket de [{2}] de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin(), MetierTicketService.InfoService.Titre.ToUpper())
                        };
                        message.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                        message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(ContexteMetier, null, options, taillePage, true, false, new string[] { MetierDebit.GetLigVteNoLigVte().Value.ToString() }), message.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                        message.Send(ContexteMetier, "{{mag}}");
                        envoye = true;
                    }
                    catch (Exception exception)
                    {
                        ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de service", new object[] { exception });
                    }
                }
                if (!envoye)
                {
                    // Paper output for the second and later copies, or after a failed or skipped
                    // email.
                    report.BuildAndRender(ContexteMetier, null, options, null, false, new string[] { MetierDebit.GetLigVteNoLigVte().Value.ToString() }).Print(this.PrinterName);
                }
            }
        }

        /// <summary>
        /// Prints the till roll for a sale line on PrinterName, with no options; a sale without a
        /// line id prints nothing.
        /// </summary>
        public override void PrintBandeCaisse(ContexteMetier Source, MetierDebit MetierDebit)
        {
            if (MetierDebit.GetLigVteNoLigVte() != null)
            {
                CustomReport report = new CustomReport(Source, "BANDE_CAISSE_DEFAUT");
                CustomReportOptions options = new CustomReportOptions();
                report.BuildAndRender(Source, null, options, null, false, new string[] { MetierDebit.GetLigVteNoLigVte().Value.ToString() }).Print(this.PrinterName);
            }
        }

        /// <summary>
        /// Prints a cheque from OptionCheque; there is no record id, so the report gets "0" as its
        /// key.
        /// </summary>
        public override void PrintCheque(ContexteMetier Source, OptionCheque OptionCheque)
        {
            CustomReport report = new CustomReport(Source, "CHEQUE_CAISSE_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            // The date goes in as short-date text; amount, payee and town go in unchanged.
            options.Set("date", $"{OptionCheque.Date:d}");
            options.Set("montant", OptionCheque.Montant);
            options.Set("ordre", OptionCheque.OrdreCheque);
            options.Set("ville", OptionCheque.Ville);
            report.BuildAndRender(Source, null, options, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        /// <summary>
        /// Builds a till journal for the date range, stores and till range, then prints it as a
        /// ticket on PrinterName.
        /// </summary>
        public override void PrintZ(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool RemiseBanque, bool Bons, bool RemiseEs, bool CumuleZ = false)
        {
            // Starts from the Caisse flag; each true argument ORs in one more section.
            BrouillardCaisse brouillard = new BrouillardCaisse(Source) {
                BrouillardOptions = CronArgsBrouillard.BrouillardOptions.Caisse
            };
            if (Bons)
            {
                brouillard.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Bon_du_Jour;
            }
            if (RemiseBanque)
            {
                brouillard.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Remise_Banque;
            }
            if (RemiseEs)
            {
                // The RemiseEs argument turns on the Annulation section.
                brouillard.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Annulation;
            }
            if (CumuleZ)
            {
                brouillard.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Impression_Cumulee;
            }
            // Evolution_Fond is always added, so e.g. Bons and CumuleZ true gives Caisse |
            // Bon_du_Jour | Impression_Cumulee | Evolution_Fond.
            brouillard.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Evolution_Fond;
            // The sale filter combines the date range, the till range or all tills, and the store
            // list.
            brouillard.Filters = FilterComponent.CreateForEntvte(SGBDM.ListeConnexions, Parametre.CurrentUser.Params, DateDeb, DateFin, TouteCaisse, CaisseDeb, CaisseFin, ListMags);
            VReporter.BuildAndPrintTicket(Source.ProgressTraitment, brouillard, LoadPack.CurrentCulture, this.PrinterName);
        }

        /// <summary>
        /// Sends one print job to PrinterName whose page handler draws nothing.
        /// </summary>
        protected override void OpenTiroirCode(ContexteMetier Source)
        {
            PrintDocument document = new PrintDocument();
            document.PrinterSettings.PrinterName = this.PrinterName;
            document.PrintPage += delegate (object sender, PrintPageEventArgs e)
            {
            };
            // The job is sent only when Windows recognises the printer name; an unknown or
            // "Aucune" name sends nothing.
            if (document.PrinterSettings.IsValid)
            {
                document.Print();
            }
        }

        private string stringCode(params char[] codes)
        {
            string texte = "";
            foreach (char code in codes)
            {
                texte = texte + code.ToString();
            }
            return texte;
        }

        /// <summary>
        /// Adds member identity for a loyalty-card sale, and the first card code as a formatted
        /// barcode when the card has at least one code.
        /// </summary>
        private void _InfoMembreToCustomReportOptions(MetierDebit Vte, ref CustomReportOptions Opts)
        {
            if (Vte.IsCarte())
            {
                this._InfoMembre2ToCustomReportOptions(Vte.MetierCarteClient, ref Opts);
                if (Vte.MetierCarteClient.GetCodes().Count > 0)
                {
                    // Only the first code in the list is used; a card with no codes leaves
                    // code_client unset.
                    Opts.Set("code_client", FormatString.FormatageCodeBarre(Vte.MetierCarteClient.GetCodes()[0].Code));
                }
            }
        }

        /// <summary>
        /// Sets ident, nom and prenom only when the card belongs to a member; otherwise the options
        /// are left as they were.
        /// </summary>
        private void _InfoMembre2ToCustomReportOptions(MetierCarteClient Membre, ref CustomReportOptions Opts)
        {
            if (Membre.IsMembre())
            {
                Opts.Set("ident", Membre.GetMembreIdent());
                Opts.Set("nom", Membre.GetMembreNom());
                Opts.Set("prenom", Membre.GetMembrePrenom());
            }
        }

        /// <summary>
        /// Prints the given log lines, passed as an array, with "0" as the key.
        /// </summary>
        public override void PrintLogBand(ContexteMetier Source, List<string> ListLog)
        {
            CustomReport report = new CustomReport(Source, "LOGBAND_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            options.Set("listlog", ListLog.ToArray());
            report.BuildAndRender(Source, null, options, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        /// <summary>
        /// Prints or mails a voucher, then counts the print when the voucher's support is Ticket; a
        /// voucher without a number does nothing.
        /// </summary>
        public override void PrintBon(ContexteMetier ContexteMetier, MetierBon Bon, string no_magasin, MetierDebit MetierDebit = null)
        {
            if (Bon.GetBonNoBon() != null)
            {
                // Calls are serialised on LockObject, so two voucher prints cannot interleave
                // their rendering and print counting.
                lock (LockObject)
                {
                    // Title and start and end texts come from the per-type voucher settings.
                    OptionsBon optionsBon = ContexteMetier.UserParams.LocalComportement.OptionVente.SelectParamBon(Bon.GetBonTypeBon());
                    CustomReportOptions options = new CustomReportOptions();
                    CustomReport report = new CustomReport(ContexteMetier, "BON_CAISSE_DEFAUT");
                    string titre = "";
                    // A blank configured title falls back to the description of the voucher type.
                    if (optionsBon.Titre.Trim() == "")
                    {
                        titre = EnumDescription.ReturnDescription(Bon.GetBonTypeBon());
                    }
                    else
                    {
                        titre = optionsBon.Titre.Trim();
                    }
                    string texteDebut = optionsBon.TextDebutTicket;
                    string texteFin = optionsBon.TextFinTicket;
                    // When bit 2 of the voucher flag is set, the title and both texts come from
                    // the ParamsBonscadeaux user parameters instead; e.g. flag 3 gives 3 & 2 = 2
                    // and uses them, flag 1 gives 0 and keeps the per-type texts.
                    if ((Bon.GetBonFlag() & 2) != 0)
                    {
                        titre = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTitrefin").Trim();
                        texteDebut = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextdebutfin").Trim();
                        texteFin = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextFinfin").Trim();
                    }
                    options.Set("titre", titre);
                    options.Set("textedebut", texteDebut);
                    options.Set("textefin", texteFin);
                    bool envoye = false;
                    if ((this.Email && (MetierDebit != null)) && MetierDebit.IsPostEMail)
                    {
                        try
                        {
                            XRect taillePage = new XRect {
                                Height = 113.0,
                                Width = 80.0
                            };
                            // The subject includes the final title, so the mail uses whichever
                            // title was chosen above.
                            UMessage message = new UMessage {
                                BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                                Subject = LoadPack.StringFormat("Votre [{2}] de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin(), titre)
                            };
                            message.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                            message.AddAttachment(UMessageAttachment.CreateFromFile(report.BuildAndRenderToPDF(ContexteMetier, null, options, taillePage, true, false, new string[] { Bon.GetBonNoBon().ToString() }), message.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                            message.Send(ContexteMetier, "{{mag}}");
                            envoye = true;
                        }
                        catch (Exception exception)
                        {
                            ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de bon", new object[] { exception });
                        }
                    }
                    if (!envoye)
                    {
                        report.BuildAndRender(ContexteMetier, null, options, null, false, new string[] { Bon.GetBonNoBon().ToString() }).Print(this.PrinterName);
                    }
                    // Counting happens after mailing or printing and whichever of the two was
                    // used, but only for Ticket support.
                    if (optionsBon.Support == OptionsBon.TSupport.Ticket)
                    {
                        Bon.CompteImpression(ContexteMetier);
                    }
                }
            }
        }

        /// <summary>
        /// Prints a deferred-cheque slip for one payment line, keyed by its payment id, which must
        /// have a value.
        /// </summary>
        public override void PrintBonCD(ContexteMetier Source, MetierDebit.ModReg ModReg)
        {
            CustomReport report = new CustomReport(Source, "BON_CHEQUEDIFF_CAISSE_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            // Member identity is added only for member sales.
            if (ModReg.MetierDebit.IsMembre())
            {
                this._InfoMembre2ToCustomReportOptions(ModReg.MetierDebit.MetierCarteClient, ref options);
            }
            // The amount is formatted with "n" using the sale day's number format, e.g. 1234.5
            // gives "1,234.50" with an en-US format or "1 234,50" with fr-FR.
            options.Set("montant", string.Format(ModReg.MetierDebit.MetierJourneeVente.GetNumberFormatInfo(null), "{0:n}", ModReg.Rg));
            options.Set("date_diff", $"{ModReg.Date_Dif:d}");
            report.BuildAndRender(Source, null, options, null, false, new string[] { ModReg.No_ModReg.Value.ToString() }).Print(this.PrinterName);
        }

        /// <summary>
        /// Prints barcode-entry headers; a null or empty header list prints nothing.
        /// </summary>
        public override void PrintSaisieBarre(ContexteMetier Source, OptionSaisieBarre Params)
        {
            if ((Params.No_Entetes != null) && (Params.No_Entetes.Count > 0))
            {
                string reportName;
                // Each entry type maps to its own report name; BonTransfert and unmapped types
                // throw NotImplementedException before any report is built.
                switch (Params.TypeSaisie)
                {
                    case TypeSaisie.BonTransfert:
                        throw new NotImplementedException();

                    case TypeSaisie.ChangementPrix:
                        reportName = "SAISIE_BARRE_PRIX_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Inventaire:
                        reportName = "SAISIE_BARRE_INV_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Livraison:
                        reportName = "SAISIE_BARRE_REC_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.RetourFournisseur:
                        reportName = "SAISIE_BARRE_MVT_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Transfert:
                        reportName = "SAISIE_BARRE_TRA_CAISSE_DEFAUT";
                        break;

                    default:
                        throw new NotImplementedException();
                }
                CustomReport report = new CustomReport(Source, reportName);
                CustomReportOptions options = new CustomReportOptions();
                this._SetParamsBar(Params.OptionsEdition, ref options);
                // All header ids are passed together, so one print covers every selected header.
                report.BuildAndRender(Source, null, options, null, false, Params.No_Entetes.ToArray()).Print(this.PrinterName);
            }
        }

        /// <summary>
        /// Copies the display settings into the options; the two enum settings go in as their int
        /// values.
        /// </summary>
        private void _SetParamsBar(ParametrageEditionSaisieBarre ParamsBar, ref CustomReportOptions Opts)
        {
            Opts.Set("crit", (int) ParamsBar.AffichageCriteres);
            Opts.Set("code_modele", ParamsBar.AfficherCodeModele);
            Opts.Set("lib_modele", ParamsBar.AfficherLibelleModele);
            Opts.Set("tri", (int) ParamsBar.TriCriteres);
        }

        public override void PrintEtiquetteBon(ContexteMetier Source, OptionBons OptionsBons)
        {
        }

        public override void PrintEtiquetteClient(ContexteMetier Source, OptionClients OptionClients)
        {
        }

        public override void PrintEtiquetteCarteInterne(ContexteMetier Source, string No_CP_Carte)
        {
        }

        /// <summary>
        /// Prints the sales listing with every filter passed as an option and "0" as the key.
        /// </summary>
        public override void EditionDesVente(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool EditLibelle, bool FiltreH, DateTime HeureDeb, DateTime HeureFin, bool FiltreD, long CodeDeb, long CodeFin)
        {
            CustomReport report = new CustomReport(Source, "VENTES_CAISSE_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            options.Set("date_deb", $"{DateDeb:d}");
            options.Set("date_fin", $"{DateFin:d}");
            options.Set("mags", ListMags.ToArray());
            options.Set("toute_caisse", TouteCaisse);
            options.Set("caisse_deb", CaisseDeb);
            options.Set("caisse_fin", CaisseFin);
            options.Set("edit_lib", EditLibelle);
            options.Set("filtre_h", FiltreH);
            // Hours are reduced to HH:mm text, e.g. 14:05, so only the time of day is passed on.
            options.Set("heure_deb", $"{HeureDeb:HH:mm}");
            options.Set("heure_fin", $"{HeureFin:HH:mm}");
            options.Set("filtre_d", FiltreD);
            options.Set("code_deb", CodeDeb);
            options.Set("code_fin", CodeFin);
            report.BuildAndRender(Source, null, options, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        /// <summary>
        /// Prints a faulty-item message with its code.
        /// </summary>
        public override void MessageDefectueur(ContexteMetier Source, string Message, string Code)
        {
            CustomReport report = new CustomReport(Source, "MSG_DEFECTUEUX_CAISSE_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            options.Set("message", Message);
            // An empty code is replaced by "0"; a null code is passed on as null.
            if (Code == "")
            {
                Code = "0";
            }
            options.Set("code", Code);
            report.BuildAndRender(Source, null, options, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        /// <summary>
        /// Test receipt with no options; where other calls pass ids, this one passes a SQL text
        /// selecting the highest no_ligvte.
        /// </summary>
        public override void TestImpressionTicket(ContexteMetier Source)
        {
            new CustomReport(Source, "TICKET_CAISSE_DEFAUT").BuildAndRender(Source, null, null, null, false, new string[] { "SELECT no_ligvte FROM ligvte ORDER BY no_ligvte DESC LIMIT 1" }).Print(this.PrinterName);
        }

        public override void TestImpressionEltron(ContexteMetier Source)
        {
        }

        /// <summary>
        /// Prints a transfer ticket for the given headers using the same display settings as the
        /// barcode sheets.
        /// </summary>
        public override void ImpressionTransfert(ContexteMetier Source, OptionSaisieBarre OptionSaisieBarre)
        {
            CustomReport report = new CustomReport(Source, "TRANSFERT_TICKET_DEFAUT");
            CustomReportOptions options = new CustomReportOptions();
            this._SetParamsBar(OptionSaisieBarre.OptionsEdition, ref options);
            report.BuildAndRender(Source, null, options, null, false, OptionSaisieBarre.No_Entetes.ToArray()).Print(this.PrinterName);
        }

        /// <summary>
        /// Prints order documents grouped by order type, either as tickets straight to PrinterName
        /// or merged into one formatter that is returned.
        /// </summary>
        public override CustomReportFormater ImpressionReservation(ContexteMetier ContexteMetier, Dictionary<TypeCdeClient, List<string>> nosByType)
        {
            // Formatter created with the "BROUILLON" mark, used when isolated or school mode is
            // on; it only gets pages in the non-ticket branch.
            CustomReportFormater formater = new CustomReportFormater(ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse, "BROUILLON");
            foreach (KeyValuePair<TypeCdeClient, List<string>> pair in nosByType)
            {
                string reportName = null;
                // The ImpreReservationTicket setting chooses between the _TICKET report names and
                // the full-page ones.
                if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                {
                    // Types without a case here leave reportName null and their numbers are
                    // skipped.
                    switch (pair.Key)
                    {
                        case TypeCdeClient.Devis:
                            reportName = "BON_DEVIS_CLIENT_TICKET";
                            break;

                        case TypeCdeClient.Internet:
                            reportName = "INTERNET_CDE_BONCDE_TICKET";
                            break;

                        case TypeCdeClient.Negoce:
                            reportName = "BON_COMMANDE_CLIENT_TICKET";
                            break;

                        case TypeCdeClient.Reservation:
                            reportName = "BON_RESERVATION_CLIENT_TICKET";
                            break;
                    }
                }
                else
                {
                    switch (pair.Key)
                    {
                        case TypeCdeClient.Devis:
                            reportName = "BON_DEVIS_CLIENT";
                            break;

                        case TypeCdeClient.Internet:
                            reportName = "INTERNET_CDE_BONCDE";
                            break;

                        case TypeCdeClient.Negoce:
                            reportName = "BON_COMMANDE_CLIENT";
                            break;

                        case TypeCdeClient.Reservation:
                            reportName = "BON_RESERVATION_CLIENT";
                            break;
                    }
                }
                if (reportName != null)
                {
                    CustomReport report = new CustomReport(ContexteMetier, reportName);
                    if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                    {
                        // Ticket mode prints each type's documents at once on PrinterName.
                        report.BuildAndRender(ContexteMetier, null, null, null, false, pair.Value.ToArray()).Print(this.PrinterName);
                    }
                    else
                    {
                        // Page mode builds the report for all numbers of the type and appends its
                        // pages to the shared formatter, so every type ends up in one document.
                        report.Build(ContexteMetier, null, null, pair.Value.ToArray());
                        report.RenderInto(ContexteMetier, formater, null);
                    }
                }
            }
            // Ticket mode returns null because everything has already been printed; page mode
            // returns the filled formatter for the caller to show or print.
            if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
            {
                return null;
            }
            return formater;
        }
    }
}
