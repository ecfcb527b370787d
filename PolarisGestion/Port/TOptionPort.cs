/*
 * Base option for a point-of-sale output port, with virtual members that subclasses override to
 * supply the port, to say whether it is configured and to choose a row of editor types. Each
 * printing method follows one path: return unless IsParametrage is true, read an editor type name
 * from ParamPort.OptionPort.Assembly indexed by TypePortParam, create it by reflection as an
 * IEditPort, give it a new port from CreatePort, then call Print with the arguments packed into an
 * object array. With the base defaults every print does nothing. PrintTicket and OpenTiroir record
 * a count or an audit entry before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using ParamPort;
using System.Windows.Forms;
using CustomReports;
using VReport;
using TemplateObjet;
using ralrifen_Ventes;
using ralrifen_GestionStock.Metier.Mouvement;
using logger;
using ralrifen_GestionStock.Metier.Vente;
using ralrifen_GestionStock.Metier;
using LoadResources;
using Port.Params;

namespace Port
{
    /// <summary>
    /// Serializable; a subclass needs its own attribute to be serializable too, as TOptionUSB has.
    /// </summary>
    [Serializable]
    public class TOptionPort : AutoObject
    {

        /// <summary>
        /// Static, so one lock object is shared by every option instance.
        /// </summary>
        public static object LockObject = new object();
        public int TimeOut = 1000;
        /// <summary>
        /// Raised through OnApresParentReactive; TOptionUSB forwards the event from its dialog to
        /// it.
        /// </summary>
        public event EventHandler ApresParentReactive;

        /// <summary>
        /// Set by subclass constructors; for example, TOptionUSB sets TypeDePort.USB.
        /// </summary>
        public TypeDePort TypeDePort;

        /// <summary>
        /// Base returns null; the print methods call it only after the IsParametrage check, so a
        /// subclass that enables printing must return a real port.
        /// </summary>
        public virtual IPort CreatePort()
        {
            return null;
        }

        /// <summary>
        /// Gate for all printing: false in the base, so each print method returns at once with no
        /// side effect, including no ticket count.
        /// </summary>
        public virtual bool IsParametrage
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsVirtuel
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Text describing the option's settings; overrides format their own parameters into it.
        /// </summary>
        public virtual string ParamToString()
        {
            return LoadResources.LoadPack.Translate("Aucun paramètre spécifique");
        }

        /// <summary>
        /// Empty in the base because there is nothing to configure; overrides open their own
        /// settings dialog owned by Parent.
        /// </summary>
        public virtual void Param(Form Parent)
        {
        }

        /// <summary>
        /// Raises ApresParentReactive with this option as sender; with no subscriber it does
        /// nothing.
        /// </summary>
        protected void OnApresParentReactive()
        {
            if (this.ApresParentReactive != null)
            {
                this.ApresParentReactive(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Records the sale line before printing. A priced ticket increments its count through
        /// CompteTicket, while a ticket without prices writes an NF525 editor-function audit entry
        /// with the formatted internal number. Nothing happens when the port is not configured or
        /// when no_ligvte is null.
        /// </summary>
        public void PrintTicket(ContexteMetier Source, Int64? no_ligvte, Boolean SansPrix, Boolean ForcePhysique = false)
        {
            if (!IsParametrage) return;
            if (!no_ligvte.HasValue) return;

            if (SansPrix == false)
                MetierDebit.CompteTicket(Source, no_ligvte.Value);
            else
                Source.Logs.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.ValeurBryFiscalSaisie, "Numéro : " + Signature.FormatNF525DocumentNoInterne(no_ligvte.Value));

            // Printing comes after the count or audit, so that record is already written if the
            // editor throws.
            this.PrintTicketCode(Source, no_ligvte, SansPrix, ForcePhysique);
        }

        /// <summary>
        /// Same steps as the overload that takes a line number, but starts from a loaded debit; a
        /// priced ticket calls both the two-argument CompteTicket with the line number and the
        /// parameterless CompteTicket.
        /// </summary>
        public void PrintTicket(ContexteMetier Source, MetierDebit MetierDebit, Boolean SansPrix, Boolean ForcePhysique = false)
        {
            if (!IsParametrage) return;
            if (!MetierDebit.GetLigVteNoLigVte().HasValue) return;

            if (SansPrix == false)
            {
                MetierDebit.CompteTicket(Source, MetierDebit.GetLigVteNoLigVte().Value);
                MetierDebit.CompteTicket();
            }
            else
                Source.Logs.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.ValeurBryFiscalSaisie, "Numéro : " + Signature.FormatNF525DocumentNoInterne(MetierDebit.GetLigVteNoLigVte().Value));
            this.PrintTicketCode(Source, MetierDebit, SansPrix, ForcePhysique);
        }


        /// <summary>
        /// Loads the sale line and its debit from the number, then hands off to the MetierDebit
        /// overload, so an override of that overload also serves this entry point unless this one
        /// is overridden too.
        /// </summary>
        protected virtual void PrintTicketCode(ContexteMetier Source, Int64? no_ligvte, Boolean SansPrix, Boolean ForcePhysique = false)
        {
            if (!no_ligvte.HasValue) return;
            MetierDebit MetierDebit = MetierJourneeVente.LoadLigVte(Source, no_ligvte.Value, true, true).LoadDebit(Source, no_ligvte.Value);
            this.PrintTicketCode(Source, MetierDebit, SansPrix, ForcePhysique);
        }

        protected virtual void PrintTicketCode(ContexteMetier Source, MetierDebit MetierDebit, Boolean SansPrix, Boolean ForcePhysique = false)
        {
            // For TOptionUSB, (int)TypePortParam.Usb selects the row whose Ticket type name is
            // loaded; Type.GetType needs an assembly-qualified name for a type outside the calling
            // assembly and the core library.
            IEditPort EditTicket = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Ticket));
            EditTicket.Port = CreatePort();
            // Editors receive their arguments by position, so this array order must match what the
            // ticket editor reads.
            EditTicket.Print(Source, new object[] { MetierDebit, SansPrix, ForcePhysique });
        }

        public virtual void TicketCartePrePayer(ContexteMetier Source, MetierCPCarte MetierCPCarte, MetierDebit MetierDebit)
        {
            if (!IsParametrage) return;
            // The card and the debit are sent in that order to the editor named in the
            // TicketCartePrePayerNF525 entry.
            IEditPort EditBand = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TicketCartePrePayerNF525));
            EditBand.Port = CreatePort();
            EditBand.Print(Source, new object[] { MetierCPCarte, MetierDebit });
        }
        

        public virtual void TicketService(ContexteMetier Source, MetierTicketService MetierTicketService, MetierDebit MetierDebit, string[] Message, DateTime? Dateprevisionnel, int CptPrint, Int64? code = null)
        {
            if (!IsParametrage) return;
            IEditPort EditTicket = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TicketService));
            EditTicket.Port = CreatePort();
            // The array carries the service, the debit, the message lines, the planned date and
            // the optional code, in that order.
            EditTicket.Print(Source, new object[] { MetierTicketService, MetierDebit, Message, Dateprevisionnel, code });
        }



        public virtual void PrintBandeCaisse(ContexteMetier Source, MetierDebit MetierDebit)
        {
            if (!IsParametrage) return;
            IEditPort EditBand = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].BandCaisse));
            EditBand.Port = CreatePort();
            EditBand.Print(Source, new object[] { MetierDebit });
        }

        public virtual void PrintCheque(ContexteMetier Source, OptionCheque OptionCheque)
        {
            if (!IsParametrage) return;
            IEditPort EditBand = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Cheque));
            EditBand.Port = CreatePort();
            EditBand.Print(Source, new object[] { OptionCheque });
        }

        public virtual void PrintFacturette(ContexteMetier Source, MetierDebit MetierDebit, MetierFacture MetierFacture)
        {
            if (!IsParametrage) return;
            IEditPort EditFacturette = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Facturette));
            EditFacturette.Port = CreatePort();
            EditFacturette.Print(Source, new object[] { MetierDebit, MetierFacture });
        }

        public virtual void PrintZ(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, Boolean TouteCaisse, int CaisseDeb, int CaisseFin, Boolean RemiseBanque, Boolean Bons, Boolean RemiseEs, bool CumuleZ = false)
        {
            if (!IsParametrage) return;
            IEditPort EditZ = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Z));
            EditZ.Port = CreatePort();
            // Ten arguments in declaration order, with CumuleZ last; it defaults to false.
            EditZ.Print(Source, new object[] { DateDeb, DateFin, ListMags, TouteCaisse, CaisseDeb, CaisseFin, RemiseBanque, Bons, RemiseEs, CumuleZ });
        }

        /// <summary>
        /// Increments the drawer-opening count through CptOpenTiroir, then sends the open command;
        /// both steps happen only when the port is configured.
        /// </summary>
        public void OpenTiroir(ContexteMetier Source)
        {
            if (!IsParametrage) return;
            MetierJourneeVente.CptOpenTiroir(Source);
            OpenTiroirCode(Source);
        }

        /// <summary>
        /// Checks IsParametrage again because this protected virtual method can be called directly
        /// by a subclass; Print receives null instead of an argument array.
        /// </summary>
        protected virtual void OpenTiroirCode(ContexteMetier Source)
        {
            if (!IsParametrage) return;
            IEditPort EditTiroir = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Tiroir));
            EditTiroir.Port = CreatePort();
            EditTiroir.Print(Source, null);
        }

        /// <summary>
        /// Wraps a single text into a one-element list, so both overloads go through the virtual
        /// list version.
        /// </summary>
        public void PrintLogBand(ContexteMetier Source, String ListLog)
        {
            List<string> lls = new List<string>();
            lls.Add(ListLog);

            PrintLogBand(Source, lls);
        }

        public virtual void PrintLogBand(ContexteMetier Source, List<string> ListLog)
        {
            if (!IsParametrage) return;
            IEditPort EditLogBand = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].LogBand));
            EditLogBand.Port = CreatePort();
            EditLogBand.Print(Source, new object[] { ListLog });
        }

        public virtual void PrintBon(ContexteMetier Source, MetierBon Bon, String no_magasin, MetierDebit MetierDebit = null)
        {
            if (!IsParametrage) return;
            IEditPort EditBon = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Bon));
            EditBon.Port = CreatePort();
            EditBon.Print(Source, new object[] { Bon, no_magasin });
        }

        public virtual void PrintBonCD(ContexteMetier Source, MetierDebit.ModReg ModReg)
        {
            if (!IsParametrage) return;
            IEditPort EditBonCD = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].BonCD));
            EditBonCD.Port = CreatePort();
            EditBonCD.Print(Source, new object[] { ModReg });
        }

        public virtual void PrintSaisieBarre(ContexteMetier Source, OptionSaisieBarre Params)
        {
            if (!IsParametrage) return;
            IEditPort EditSaisieBarre = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EditSaisieBarre));
            EditSaisieBarre.Port = CreatePort();
            EditSaisieBarre.Print(Source, new object[] { Params });
        }

        public virtual void PrintEtiquetteBon(ContexteMetier Source, OptionBons  OptionsBons)
        {
            if (!IsParametrage) return;
            IEditPort EditEtiquette = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteBons));
            EditEtiquette.Port = CreatePort();
            EditEtiquette.Print(Source, new object[] { OptionsBons });
        }
        public virtual void PrintEtiquetteClient(ContexteMetier Source, OptionClients OptionClients)
        {
            if (!IsParametrage) return;
            IEditPort EditEtiquette = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteClient));
            EditEtiquette.Port = CreatePort();
            EditEtiquette.Print(Source, new object[] { OptionClients });
        }

        public virtual void PrintEtiquetteCarteInterne(ContexteMetier Source, string No_CP_Carte)
        {
            if (!IsParametrage) return;
            IEditPort EditEtiquette = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteCarteInterne));
            EditEtiquette.Port = CreatePort();
            EditEtiquette.Print(Source, new object[] { No_CP_Carte });
        }

        public virtual void EditionDesVente(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, Boolean TouteCaisse, int CaisseDeb, int CaisseFin, Boolean EditLibelle, bool FiltreH, DateTime HeureDeb, DateTime HeureFin, bool FiltreD, long CodeDeb, long CodeFin)
        {
            if (!IsParametrage) return;
            IEditPort EditEditionDesVente = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EditionDesVente));
            EditEditionDesVente.Port = CreatePort();
            // Thirteen arguments packed in declaration order; the editor reads the hour and code
            // filters by position.
            EditEditionDesVente.Print(Source, new object[] { DateDeb, DateFin, ListMags, TouteCaisse, CaisseDeb, CaisseFin, EditLibelle, FiltreH, HeureDeb, HeureFin, FiltreD, CodeDeb, CodeFin });
        }

        public virtual void MessageDefectueur(ContexteMetier Source, string Message, string Code)
        {
            if (!IsParametrage) return;
            IEditPort EditMessage = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].MessageDefectueux));
            EditMessage.Port = CreatePort();
            EditMessage.Print(Source, new Object[] { Message, Code });
        }

        public virtual void TestImpressionTicket(ContexteMetier Source)
        {
            if (!IsParametrage) return;
            IEditPort EditMessage = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TestImpressionTicket));
            EditMessage.Port = CreatePort();
            // An empty array, not null as with the drawer command.
            EditMessage.Print(Source, new Object[] { });
        }

        public virtual void TestImpressionEltron(ContexteMetier Source)
        {
            if (!IsParametrage) return;
            IEditPort EditMessage = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TestImpressionEltron));
            EditMessage.Port = CreatePort();
            EditMessage.Print(Source, new Object[] { });
        }

        public virtual void ImpressionTransfert(ContexteMetier Source, OptionSaisieBarre OptionSaisieBarre)
        {
            if (!IsParametrage) return;
            IEditPort EditMessage = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].ImpressionTransfert));
            EditMessage.Port = CreatePort();
            EditMessage.Print(Source, new Object[] { OptionSaisieBarre });
        }


        /// <summary>
        /// The base getter throws with a translated message, so a subclass that enables
        /// IsParametrage must override it; the print methods read it only after that check.
        /// </summary>
        public virtual TypePortParam TypePortParam
        {
            get
            {
                throw new Exception(LoadPack.Translate("Vous devez implémenter TypePortParam"));
            }
        }


        /// <summary>
        /// Returns a formatter holding the rendered reports, or null when the output went to the
        /// ticket port or no port is configured for it.
        /// </summary>
        public virtual CustomReportFormater ImpressionReservation(ContexteMetier ContexteMetier, Dictionary<RepCommon.TypeCdeClient, List<String>> nosByType)
        {
            // When ticket printing is requested but the port is not configured, nothing is printed
            // and null is returned.
            if (IsParametrage == false && ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                return null;

            // The first constructor argument is true when IsolatedMode or ModeEcoleCaisse is set.
            CustomReportFormater CustomReportFormater = new CustomReportFormater(ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse, "BROUILLON");

            if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
            {
                IEditPort EditReservation = (IEditPort)Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].ImpressionReservation));
                EditReservation.Port = CreatePort();
                EditReservation.Print(ContexteMetier, new object[] { nosByType });
            }
            else
            {
                // Each command type maps to one report name; a type with no case leaves reportName
                // null and is skipped. For example, {Devis: ["12","15"], Reservation: ["20"]}
                // renders BON_DEVIS_CLIENT for two numbers and then BON_RESERVATION_CLIENT for
                // one, into the same formatter.
                foreach (var pair in nosByType)
                {
                    String reportName = null;
                    switch (pair.Key)
                    {
                        case RepCommon.TypeCdeClient.Devis: reportName = "BON_DEVIS_CLIENT"; break;
                        case RepCommon.TypeCdeClient.Internet: reportName = "INTERNET_CDE_BONCDE"; break;
                        case RepCommon.TypeCdeClient.Negoce: reportName = "BON_COMMANDE_CLIENT"; break;
                        case RepCommon.TypeCdeClient.Reservation: reportName = "BON_RESERVATION_CLIENT"; break;
                    }
                    if (reportName != null)
                    {
                        var report = new CustomReport(ContexteMetier, reportName);
                        report.Build(ContexteMetier, null, null, pair.Value.ToArray());
                        report.RenderInto(ContexteMetier, CustomReportFormater, null);
                    }
                }
            }

            // On the ticket path the formatter was created but holds no report, so null is
            // returned instead.
            if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
                return null;

            return CustomReportFormater;
        }

    }
}
