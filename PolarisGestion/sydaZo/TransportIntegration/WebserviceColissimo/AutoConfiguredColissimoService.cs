/*
 * Reads the Colissimo contract number, password, label output type and print offsets from user
 * parameters once, at construction, and exposes them read-only to subclasses that build label
 * requests. It extends ColissimoService. Two static helpers read the preferred label printer and
 * the preferred CN23 printer. Each helper maps an empty setting to null.
 */
using InfosReaders;
using logger;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System.Drawing.Printing;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class AutoConfiguredColissimoService : ColissimoService
    {
        private OutputFormat _FormatEtiquette;

        private string _ContractID;

        private string _ContractPW;

        public OutputFormat FormatEtiquette
        {
            get
            {
                return _FormatEtiquette;
            }
        }

        public string NumeroContrat
        {
            get
            {
                return _ContractID;
            }
        }

        public string MotDePasse
        {
            get
            {
                return _ContractPW;
            }
        }

        /// <summary>
        /// An empty setting returns null so that callers can test one value for "no printer
        /// chosen". A null from GetString also comes back as null, because the equality test with
        /// "" fails.
        /// </summary>
        public static string GetPreferedPrinter(IParamsValues userParams)
        {
            string PrefPrinter = userParams.GetString("ParamsColissimoEtqPrinter");

            if (PrefPrinter == "")
                return null;
            else
                return PrefPrinter;
        }

        public static string GetPreferedPrinterCN23(IParamsValues userParams)
        {
            string PrefPrinter = userParams.GetString("ParamsColissimoCN23Printer");

            if (PrefPrinter == "")
                return null;
            else
                return PrefPrinter;
        }

        public AutoConfiguredColissimoService(IParamsValues userParams)
        {
            // The constructor arguments only create the object: the type and both offsets are all
            // replaced from parameters just below.
            _FormatEtiquette = new OutputFormat(FormatsEtq.PDF_A4_300dpi, 0, 0);

            _ContractID = userParams.GetString("ParamsColissimoContractNo");
            _ContractPW = userParams.GetString("ParamsColissimoContractPassword");

            // The stored value is unboxed straight to FormatsEtq, so it must hold a value of that
            // enum or of its underlying type, or the cast throws InvalidCastException.
            _FormatEtiquette.outputPrintingType = (FormatsEtq)userParams.GetValue("ParamsColissimoFormatEtq");
            _FormatEtiquette.x = userParams.GetInt32("ParamsColissimoDecalageX");
            _FormatEtiquette.y = userParams.GetInt32("ParamsColissimoDecalageY");
        }
    }
}
