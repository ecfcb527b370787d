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

    [Serializable]
    public class TOptionPrinterDriver : TOptionPort
    {
        public bool Email;
        public string PrinterName = "Aucune";

        public TOptionPrinterDriver()
        {
            base.TypeDePort = Port.TypeDePort.Printer;
        }

        public override IPort CreatePort()
        {
            return null;
        }

        public override bool IsParametrage =>
            true;

        public override bool IsVirtuel =>
            Email;

        public override string ParamToString()
        {
            return LoadPack.StringFormat("Imprimante Windows {0}{1}", new object[] { this.PrinterName, this.Email ? " + Email" : "" });
        }

        public override void Param(Form Parent)
        {
            SaisieParamDriver driver1 = new SaisieParamDriver(LoadPack.Translate("Choisissez une imprimante à utiliser"));
            List<Tuple<string, object>> list1 = new List<Tuple<string, object>>();
            foreach (string text1 in PrinterSettings.InstalledPrinters)
            {
                Tuple<string, object> tuple1 = new Tuple<string, object>(text1, text1);
                list1.Add(tuple1);
            }
            driver1.Liste = list1;
            if (this.PrinterName != "Aucune")
            {
                driver1.Selected = new Tuple<string, object>(this.PrinterName, this.PrinterName);
            }
            driver1.Email = this.Email;
            driver1.SelectionChanged += new EventHandler(this.browse_SelectionChanged);
            driver1.ApresParentReactive += new EventHandler(this.browse_ApresParentReactive);
            driver1.ShowOwned(Parent);
        }

        private void browse_ApresParentReactive(object sender, EventArgs e)
        {
            base.OnApresParentReactive();
        }

        public override TypePortParam TypePortParam =>
            TypePortParam.Printer;

        private void browse_SelectionChanged(object sender, EventArgs e)
        {
            SaisieParamDriver driver1 = (SaisieParamDriver) sender;
            this.PrinterName = (string) driver1.Selected.Item2;
            this.Email = driver1.Email;
        }

        protected override void PrintTicketCode(ContexteMetier ContexteMetier, long? no_ligvte, bool SansPrix, bool ForcePhysique = false)
        {
            string text1;
            if (no_ligvte == null)
            {
                return;
            }
            CustomReport report1 = null;
            MetierDebit debit1 = MetierDebit.LoadLigVte(ContexteMetier, no_ligvte.Value, true, true);
            if (!SansPrix)
            {
                ContexteMetier metier1 = ContexteMetier;
                string text2 = "TICKET_CAISSE_DEFAUT";
                long? nullable1 = debit1.MetierJourneeVente.GetPaysMagasin();
                report1 = new CustomReport(metier1, text2 + MetierFacture.GetPaysNomFacture(nullable1.Value));
            }
            else
            {
                long? nullable1 = debit1.MetierJourneeVente.GetPaysMagasin();
                text1 = MetierFacture.GetPaysNomFacture(nullable1.Value);
                report1 = new CustomReport(ContexteMetier, "TICKET_CAISSE_SANSPRIX_DEFAUT" + text1);
            }
            bool flag1 = false;
            CustomReportOptions options1 = new CustomReportOptions();
            if (debit1.IsCarte())
            {
                int num1 = debit1.MetierCarteClient.GetMetaCartePointFlottantRestant(debit1.MetierJourneeVente.GetEntVteDateVte());
                options1.Set("point", num1);
                MetierDebit debit2 = debit1;
                MetierJourneeVente vente1 = debit1.MetierJourneeVente;
                long? nullable2 = null;
                string text3 = debit2.GetTextTicketFidelite(vente1.GetNumberFormatInfo(nullable2)).Replace('\n', '§');
                options1.Set("messagefid", text3);
            }
            else
            {
                options1.Set("point", 0);
                options1.Set("messagefid", "");
            }
            if ((this.Email && !ForcePhysique) && debit1.IsPostEMail)
            {
                try
                {
                    XRect rect1 = new XRect {
                        Height = 113.0,
                        Width = 80.0
                    };
                    UMessage message1 = new UMessage {
                        BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF
                    };
                    if (SansPrix)
                    {
                        message1.Subject = LoadPack.StringFormat("Votre ticket à donner avec votre cadeau de {1} du {0:d}", debit1.MetierJourneeVente.GetEntVteDateVte(), debit1.MetierJourneeVente.GetNomMagasin());
                    }
                    else
                    {
                        message1.Subject = LoadPack.StringFormat("Votre ticket de {1} du {0:d}", debit1.MetierJourneeVente.GetEntVteDateVte(), debit1.MetierJourneeVente.GetNomMagasin());
                    }
                    message1.AddRecipient(debit1.MetierCarteClient.GetMembreMail1());
                    UMessage message2 = message1;
                    CustomReport report2 = report1;
                    ContexteMetier metier3 = ContexteMetier;
                    text1 = no_ligvte.HasValue ? no_ligvte.GetValueOrDefault().ToString() : null;
                    message2.AddAttachment(UMessageAttachment.CreateFromFile(report2.BuildAndRenderToPDF(metier3, null, options1, new XRect?(rect1), true, debit1.GetModeEcole().Value, new string[] { text1 }), message1.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                    message1.Send(ContexteMetier, "{{mag}}");
                    flag1 = true;
                }
                catch (Exception exception1)
                {
                    ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket", new object[] { exception1 });
                }
            }
            if (!flag1)
            {
                CustomReport report3 = report1;
                ContexteMetier metier4 = ContexteMetier;
                text1 = no_ligvte.HasValue ? no_ligvte.GetValueOrDefault().ToString() : null;
                report3.BuildAndRender(metier4, null, options1, null, debit1.GetModeEcole().Value, new string[] { text1 }).Print(this.PrinterName);
            }
        }

        public override void PrintFacturette(ContexteMetier Source, MetierDebit MetierDebit, MetierFacture MetierFacture)
        {
            throw new Exception("En cours de Développement ");
        }

        protected override void PrintTicketCode(ContexteMetier Source, MetierDebit MetierDebit, bool SansPrix, bool ForcePhysique = false)
        {
            this.PrintTicketCode(Source, MetierDebit.GetLigVteNoLigVte(), SansPrix, ForcePhysique);
        }

        public override void TicketCartePrePayer(ContexteMetier ContexteMetier, MetierCPCarte MetierCPCarte, MetierDebit MetierDebit)
        {
            CustomReport report1 = new CustomReport(ContexteMetier, "TICKET_CARTE_PREPAYEE_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            options1.Set("valeur", MetierCPCarte.GetCPCarteValeur());
            options1.Set("date_validite", $"{MetierCPCarte.GetCPCarteDateValidite():d}");
            options1.Set("date_depart", $"{MetierCPCarte.GetCPCarteDateDepart():d}");
            options1.Set("code_barre", MetierCPCarte.GetCodeCode());
            bool flag1 = false;
            if ((this.Email && (MetierDebit != null)) && MetierDebit.IsPostEMail)
            {
                try
                {
                    XRect rect1 = new XRect {
                        Height = 113.0,
                        Width = 80.0
                    };
                    UMessage message1 = new UMessage {
                        BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                        Subject = LoadPack.StringFormat("Votre ticket de carte pré-payée de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin())
                    };
                    message1.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                    UMessage message2 = message1;
                    CustomReport report2 = report1;
                    ContexteMetier metier2 = ContexteMetier;
                    long? nullable1 = MetierCPCarte.GetCPCarteNoCPCarte();
                    string text1 = nullable1.HasValue ? nullable1.GetValueOrDefault().ToString() : null;
                    message2.AddAttachment(UMessageAttachment.CreateFromFile(report2.BuildAndRenderToPDF(metier2, null, options1, new XRect?(rect1), true, false, new string[] { text1 }), message1.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                    message1.Send(ContexteMetier, "{{mag}}");
                    flag1 = true;
                }
                catch (Exception exception1)
                {
                    ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail carte pre-payée", new object[] { exception1 });
                }
            }
            if (!flag1)
            {
                CustomReport report3 = report1;
                ContexteMetier metier3 = ContexteMetier;
                long? nullable = MetierCPCarte.GetCPCarteNoCPCarte();
                string text2 = nullable.HasValue ? nullable.GetValueOrDefault().ToString() : null;
                report3.BuildAndRender(metier3, null, options1, null, false, new string[] { text2 }).Print(this.PrinterName);
            }
        }

        public override void TicketService(ContexteMetier ContexteMetier, MetierTicketService MetierTicketService, MetierDebit MetierDebit, string[] Message, DateTime? DatePrevisionnel, int CptPrint, long? code = new long?())
        {
            string text1;
            if (MetierDebit.GetLigVteNoLigVte() != null)
            {
                CustomReport report1 = new CustomReport(ContexteMetier, "TICKET_SERVICE_DEFAUT");
                CustomReportOptions options1 = new CustomReportOptions();
                options1.Set("message", Message);
                options1.Set("titre", MetierTicketService.InfoService.Titre);
                options1.Set("texte", MetierTicketService.InfoService.TextTicket);
                options1.Set("datepre", (DatePrevisionnel == null) ? "" : $"{DatePrevisionnel.Value:d}");
                options1.Set("code", (code == null) ? 0L : code.Value);
                this._InfoMembreToCustomReportOptions(MetierDebit, ref options1);
                bool flag1 = false;
                if ((((this.Email && (MetierDebit != null)) && (CptPrint == 1)) && MetierDebit.IsPostEMail))
                {
                    try
                    {
                        XRect rect1 = new XRect {
                            Height = 113.0,
                            Width = 80.0
                        };
                        UMessage message1 = new UMessage {
                            BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                            Subject = LoadPack.StringFormat("Votre ticket de [{2}] de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin(), MetierTicketService.InfoService.Titre.ToUpper())
                        };
                        message1.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                        UMessage message2 = message1;
                        CustomReport report2 = report1;
                        ContexteMetier metier3 = ContexteMetier;
                        text1 = MetierDebit.GetLigVteNoLigVte().Value.ToString();
                        message2.AddAttachment(UMessageAttachment.CreateFromFile(report2.BuildAndRenderToPDF(metier3, null, options1, new XRect?(rect1), true, false, new string[] { text1 }), message1.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                        message1.Send(ContexteMetier, "{{mag}}");
                        flag1 = true;
                    }
                    catch (Exception exception1)
                    {
                        ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de service", new object[] { exception1 });
                    }
                }
                if (!flag1)
                {
                    CustomReport report3 = report1;
                    ContexteMetier metier2 = ContexteMetier;
                    text1 = MetierDebit.GetLigVteNoLigVte().Value.ToString();
                    report3.BuildAndRender(metier2, null, options1, null, false, new string[] { text1 }).Print(this.PrinterName);
                }
            }
        }

        public override void PrintBandeCaisse(ContexteMetier Source, MetierDebit MetierDebit)
        {
            if (MetierDebit.GetLigVteNoLigVte() != null)
            {
                CustomReport report1 = new CustomReport(Source, "BANDE_CAISSE_DEFAUT");
                CustomReportOptions options1 = new CustomReportOptions();
                ContexteMetier metier1 = Source;
                string text1 = MetierDebit.GetLigVteNoLigVte().Value.ToString();
                report1.BuildAndRender(metier1, null, options1, null, false, new string[] { text1 }).Print(this.PrinterName);
            }
        }

        public override void PrintCheque(ContexteMetier Source, OptionCheque OptionCheque)
        {
            CustomReport report1 = new CustomReport(Source, "CHEQUE_CAISSE_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            options1.Set("date", $"{OptionCheque.Date:d}");
            options1.Set("montant", OptionCheque.Montant);
            options1.Set("ordre", OptionCheque.OrdreCheque);
            options1.Set("ville", OptionCheque.Ville);
            report1.BuildAndRender(Source, null, options1, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        public override void PrintZ(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool RemiseBanque, bool Bons, bool RemiseEs, bool CumuleZ = false)
        {
            BrouillardCaisse caisse1 = new BrouillardCaisse(Source) {
                BrouillardOptions = CronArgsBrouillard.BrouillardOptions.Caisse
            };
            if (Bons)
            {
                caisse1.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Bon_du_Jour;
            }
            if (RemiseBanque)
            {
                caisse1.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Remise_Banque;
            }
            if (RemiseEs)
            {
                caisse1.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Annulation;
            }
            if (CumuleZ)
            {
                caisse1.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Impression_Cumulee;
            }
            caisse1.BrouillardOptions |= CronArgsBrouillard.BrouillardOptions.Evolution_Fond;
            caisse1.Filters = FilterComponent.CreateForEntvte(SGBDM.ListeConnexions, Parametre.CurrentUser.Params, DateDeb, DateFin, TouteCaisse, CaisseDeb, CaisseFin, ListMags);
            VReporter.BuildAndPrintTicket(Source.ProgressTraitment, caisse1, LoadPack.CurrentCulture, this.PrinterName);
        }

        protected override void OpenTiroirCode(ContexteMetier Source)
        {
            PrintDocument document1 = new PrintDocument();
            document1.PrinterSettings.PrinterName = this.PrinterName;
            document1.PrintPage += delegate (object sender, PrintPageEventArgs e)
            {
            };
            if (document1.PrinterSettings.IsValid)
            {
                document1.Print();
            }
        }

        private string stringCode(params char[] codes)
        {
            string text1 = "";
            foreach (char ch1 in codes)
            {
                text1 = text1 + ch1.ToString();
            }
            return text1;
        }

        private void _InfoMembreToCustomReportOptions(MetierDebit Vte, ref CustomReportOptions Opts)
        {
            if (Vte.IsCarte())
            {
                this._InfoMembre2ToCustomReportOptions(Vte.MetierCarteClient, ref Opts);
                if (Vte.MetierCarteClient.GetCodes().Count > 0)
                {
                    Opts.Set("code_client", FormatString.FormatageCodeBarre(Vte.MetierCarteClient.GetCodes()[0].Code));
                }
            }
        }

        private void _InfoMembre2ToCustomReportOptions(MetierCarteClient Membre, ref CustomReportOptions Opts)
        {
            if (Membre.IsMembre())
            {
                Opts.Set("ident", Membre.GetMembreIdent());
                Opts.Set("nom", Membre.GetMembreNom());
                Opts.Set("prenom", Membre.GetMembrePrenom());
            }
        }

        public override void PrintLogBand(ContexteMetier Source, List<string> ListLog)
        {
            CustomReport report1 = new CustomReport(Source, "LOGBAND_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            options1.Set("listlog", ListLog.ToArray());
            report1.BuildAndRender(Source, null, options1, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        public override void PrintBon(ContexteMetier ContexteMetier, MetierBon Bon, string no_magasin, MetierDebit MetierDebit = null)
        {
            if (Bon.GetBonNoBon() != null)
            {
                lock (LockObject)
                {
                    string text5;
                    OptionsBon bon1 = ContexteMetier.UserParams.LocalComportement.OptionVente.SelectParamBon(Bon.GetBonTypeBon());
                    CustomReportOptions options1 = new CustomReportOptions();
                    CustomReport report1 = new CustomReport(ContexteMetier, "BON_CAISSE_DEFAUT");
                    string text3 = "";
                    if (bon1.Titre.Trim() == "")
                    {
                        text3 = EnumDescription.ReturnDescription(Bon.GetBonTypeBon());
                    }
                    else
                    {
                        text3 = bon1.Titre.Trim();
                    }
                    string text4 = bon1.TextDebutTicket;
                    string text2 = bon1.TextFinTicket;
                    if ((Bon.GetBonFlag() & 2) != 0)
                    {
                        text3 = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTitrefin").Trim();
                        text4 = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextdebutfin").Trim();
                        text2 = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextFinfin").Trim();
                    }
                    options1.Set("titre", text3);
                    options1.Set("textedebut", text4);
                    options1.Set("textefin", text2);
                    bool flag1 = false;
                    if ((this.Email && (MetierDebit != null)) && MetierDebit.IsPostEMail)
                    {
                        try
                        {
                            XRect rect1 = new XRect {
                                Height = 113.0,
                                Width = 80.0
                            };
                            UMessage message1 = new UMessage {
                                BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF,
                                Subject = LoadPack.StringFormat("Votre [{2}] de {1} du {0:d}", MetierDebit.MetierJourneeVente.GetEntVteDateVte(), MetierDebit.MetierJourneeVente.GetNomMagasin(), text3)
                            };
                            message1.AddRecipient(MetierDebit.MetierCarteClient.GetMembreMail1());
                            UMessage message2 = message1;
                            CustomReport report2 = report1;
                            ContexteMetier metier2 = ContexteMetier;
                            text5 = Bon.GetBonNoBon().ToString();
                            message2.AddAttachment(UMessageAttachment.CreateFromFile(report2.BuildAndRenderToPDF(metier2, null, options1, new XRect?(rect1), true, false, new string[] { text5 }), message1.Subject, null, true), ".pdf", UMessageAttachmentZipMethod.None, null);
                            message1.Send(ContexteMetier, "{{mag}}");
                            flag1 = true;
                        }
                        catch (Exception exception1)
                        {
                            ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de bon", new object[] { exception1 });
                        }
                    }
                    if (!flag1)
                    {
                        CustomReport report3 = report1;
                        ContexteMetier metier3 = ContexteMetier;
                        text5 = Bon.GetBonNoBon().ToString();
                        report3.BuildAndRender(metier3, null, options1, null, false, new string[] { text5 }).Print(this.PrinterName);
                    }
                    if (bon1.Support == OptionsBon.TSupport.Ticket)
                    {
                        Bon.CompteImpression(ContexteMetier);
                    }
                }
            }
        }

        public override void PrintBonCD(ContexteMetier Source, MetierDebit.ModReg ModReg)
        {
            CustomReport report1 = new CustomReport(Source, "BON_CHEQUEDIFF_CAISSE_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            if (ModReg.MetierDebit.IsMembre())
            {
                this._InfoMembre2ToCustomReportOptions(ModReg.MetierDebit.MetierCarteClient, ref options1);
            }
            options1.Set("montant", string.Format((IFormatProvider) ModReg.MetierDebit.MetierJourneeVente.GetNumberFormatInfo(null), "{0:n}", ModReg.Rg));
            options1.Set("date_diff", $"{ModReg.Date_Dif:d}");
            ContexteMetier metier1 = Source;
            long? nullable = ModReg.No_ModReg;
            string text1 = nullable.Value.ToString();
            report1.BuildAndRender(metier1, null, options1, null, false, new string[] { text1 }).Print(this.PrinterName);
        }

        public override void PrintSaisieBarre(ContexteMetier Source, OptionSaisieBarre Params)
        {
            if ((Params.No_Entetes != null) && (Params.No_Entetes.Count > 0))
            {
                string text1;
                switch (Params.TypeSaisie)
                {
                    case TypeSaisie.BonTransfert:
                        throw new NotImplementedException();

                    case TypeSaisie.ChangementPrix:
                        text1 = "SAISIE_BARRE_PRIX_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Inventaire:
                        text1 = "SAISIE_BARRE_INV_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Livraison:
                        text1 = "SAISIE_BARRE_REC_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.RetourFournisseur:
                        text1 = "SAISIE_BARRE_MVT_CAISSE_DEFAUT";
                        break;

                    case TypeSaisie.Transfert:
                        text1 = "SAISIE_BARRE_TRA_CAISSE_DEFAUT";
                        break;

                    default:
                        throw new NotImplementedException();
                }
                CustomReport report2 = new CustomReport(Source, text1);
                CustomReportOptions options1 = new CustomReportOptions();
                this._SetParamsBar(Params.OptionsEdition, ref options1);
                ContexteMetier metier1 = Source;
                string[] textArray1 = Params.No_Entetes.ToArray();
                report2.BuildAndRender(metier1, null, options1, null, false, textArray1).Print(this.PrinterName);
            }
        }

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

        public override void EditionDesVente(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool EditLibelle, bool FiltreH, DateTime HeureDeb, DateTime HeureFin, bool FiltreD, long CodeDeb, long CodeFin)
        {
            CustomReport report1 = new CustomReport(Source, "VENTES_CAISSE_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            options1.Set("date_deb", $"{DateDeb:d}");
            options1.Set("date_fin", $"{DateFin:d}");
            options1.Set("mags", ListMags.ToArray());
            options1.Set("toute_caisse", TouteCaisse);
            options1.Set("caisse_deb", CaisseDeb);
            options1.Set("caisse_fin", CaisseFin);
            options1.Set("edit_lib", EditLibelle);
            options1.Set("filtre_h", FiltreH);
            options1.Set("heure_deb", $"{HeureDeb:HH:mm}");
            options1.Set("heure_fin", $"{HeureFin:HH:mm}");
            options1.Set("filtre_d", FiltreD);
            options1.Set("code_deb", CodeDeb);
            options1.Set("code_fin", CodeFin);
            report1.BuildAndRender(Source, null, options1, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        public override void MessageDefectueur(ContexteMetier Source, string Message, string Code)
        {
            CustomReport report1 = new CustomReport(Source, "MSG_DEFECTUEUX_CAISSE_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            options1.Set("message", Message);
            if (Code == "")
            {
                Code = "0";
            }
            options1.Set("code", Code);
            report1.BuildAndRender(Source, null, options1, null, false, new string[] { "0" }).Print(this.PrinterName);
        }

        public override void TestImpressionTicket(ContexteMetier Source)
        {
            new CustomReport(Source, "TICKET_CAISSE_DEFAUT").BuildAndRender(Source, null, null, null, false, new string[] { "SELECT no_ligvte FROM ligvte ORDER BY no_ligvte DESC LIMIT 1" }).Print(this.PrinterName);
        }

        public override void TestImpressionEltron(ContexteMetier Source)
        {
        }

        public override void ImpressionTransfert(ContexteMetier Source, OptionSaisieBarre OptionSaisieBarre)
        {
            CustomReport report1 = new CustomReport(Source, "TRANSFERT_TICKET_DEFAUT");
            CustomReportOptions options1 = new CustomReportOptions();
            this._SetParamsBar(OptionSaisieBarre.OptionsEdition, ref options1);
            ContexteMetier metier1 = Source;
            string[] textArray1 = OptionSaisieBarre.No_Entetes.ToArray();
            report1.BuildAndRender(metier1, null, options1, null, false, textArray1).Print(this.PrinterName);
        }

        public override CustomReportFormater ImpressionReservation(ContexteMetier ContexteMetier, Dictionary<TypeCdeClient, List<string>> nosByType)
        {
            CustomReportFormater formater1 = new CustomReportFormater(ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse, "BROUILLON");
            foreach (KeyValuePair<TypeCdeClient, List<string>> pair1 in nosByType)
            {
                string text1 = null;
                if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                {
                    switch (pair1.Key)
                    {
                        case TypeCdeClient.Devis:
                            text1 = "BON_DEVIS_CLIENT_TICKET";
                            break;

                        case TypeCdeClient.Internet:
                            text1 = "INTERNET_CDE_BONCDE_TICKET";
                            break;

                        case TypeCdeClient.Negoce:
                            text1 = "BON_COMMANDE_CLIENT_TICKET";
                            break;

                        case TypeCdeClient.Reservation:
                            text1 = "BON_RESERVATION_CLIENT_TICKET";
                            break;
                    }
                }
                else
                {
                    switch (pair1.Key)
                    {
                        case TypeCdeClient.Devis:
                            text1 = "BON_DEVIS_CLIENT";
                            break;

                        case TypeCdeClient.Internet:
                            text1 = "INTERNET_CDE_BONCDE";
                            break;

                        case TypeCdeClient.Negoce:
                            text1 = "BON_COMMANDE_CLIENT";
                            break;

                        case TypeCdeClient.Reservation:
                            text1 = "BON_RESERVATION_CLIENT";
                            break;
                    }
                }
                if (text1 != null)
                {
                    CustomReport report1 = new CustomReport(ContexteMetier, text1);
                    if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                    {
                        report1.BuildAndRender(ContexteMetier, null, null, null, false, pair1.Value.ToArray()).Print(this.PrinterName);
                    }
                    else
                    {
                        report1.Build(ContexteMetier, null, null, pair1.Value.ToArray());
                        report1.RenderInto(ContexteMetier, formater1, null);
                    }
                }
            }
            if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
            {
                return null;
            }
            return formater1;
        }
    }
}
