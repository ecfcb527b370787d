/*
 * Runs one scheduled synchronisation between the local database and the PrestaShop site whose
 * number is given in the task arguments. Run first refuses to start unless the licence grants the
 * bridge option, the daemon is the main replication service, and neither isolated nor school mode
 * is on. It then checks the site count against the licence. A site set to use the link API is
 * handed whole to LinkApi.Sync. Otherwise a PrestaShopWebService runs the client, sales,
 * catalogue, stock and price, and promotion steps, each gated by its own flag. The task outcome is
 * then taken from whether the shared log recorded errors or warnings.
 */
using norroZo.Utilitaire;
using RepCommon;
using RepGestionBase;
using System;
using System.Drawing.Imaging;
using sydaZo.PrestaShop.LinkApi;
using TemplateObjet;
using LoadResources;

namespace sydaZo.PrestaShop.Cron
{
    /// <summary>
    /// Task arguments that Run reads through _Configuration. ResyncAll defaults to false and the
    /// four step flags default to true, so a bare instance runs every step without forcing a full
    /// resync.
    /// </summary>
    public class PrestaShopCronArgs : SerializableXml<PrestaShopCronArgs>
    {
        public long No_Site;
        public bool ResyncAll;
        public bool ExportStockEtPrix = true;
        public bool ExportCatalogue  = true;
        public bool SyncClients     = true;
        public bool ImportVentes     = true;
    }
    public class PrestaShopCron : CronTacheWithArgs<PrestaShopCronArgs>
    {

        public override string LogName { get { return "prestashop"; } }

        public override bool ModernLog
        {

            get
            {
                return true;
            }
        }

        public override int LogSendTrigger
        {

            get
            {
                return 2;
            }
        }

        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            // The licence option count also serves as the maximum number of sites; zero or less
            // disables the task outright.
            int NbBridgePrestaShop = ctx.IOLicence.GetOptionNb(IOLicence.IOLicenceOptions.BridgePrestaShop);
            if (NbBridgePrestaShop <= 0)
            {
                throw new LException("Vous ne disposez pas de l'option de pont PrestaShop, la tâche de synchronisation est désactivée.");
            }
            // These guard checks throw before the try block, so the catch below does not log them
            // and no end-of-sync line follows.
            if (ctx.Daemon.IsTLR == false)
            {
                throw new LException("La tâche d'exportation vers PrestaShop ne fonctionne que sur le service de réplication principal.");
            }
            if (ctx.Daemon.IsIsolated)
            {
                throw new LException("Vous êtes en mode isolé (mode école), la tâche de synchronisation est désactivée.");
            }
            if (ctx.Daemon.ModeEcoleCaisse)
            {
                throw new LException("Vous êtes en mode école (caisse), la tâche de synchronisation est désactivée.");
            }

            try
            {
                // Counts si_site rows with site_type 2 and quarantaine 0 and compares the total
                // with the licence count; for example, 3 such sites against a count of 2 aborts
                // the run.
                int NbSiteTypeWeb = Convert.ToInt32(ctx.SQLReader(string.Format("SELECT COUNT(*) FROM si_site WHERE site_type = {0} and quarantaine = 0", 2)));
                if (NbSiteTypeWeb > NbBridgePrestaShop)
                {
                    throw new LException("Protection : il y a {0} sites alors que la licence n'en autorise que {1}.", NbSiteTypeWeb, NbBridgePrestaShop);
                }

                PrestaShopWebSiteConfiguration InitialConfiguration = null;
                // A failure while loading the site settings surfaces as an LException naming the
                // site number, with the original exception kept as its cause.
                try
                {
                    InitialConfiguration = new PrestaShopWebSiteConfiguration(ctx, _Configuration.No_Site);
                    ctx.Logs.Info("Synchronisation avec le site {0}", InitialConfiguration._SpecificConfig.URL);
                }
                catch (Exception ex)
                {
                    throw new LException(ex, "Erreur à la lecture des paramètres du site Internet n°{0}", _Configuration.No_Site);
                }

                // Link API sites skip every step below. The last argument to Sync is true when
                // either client sync or sale import is requested, and the method returns right
                // after logging the totals, though the finally block still logs the end line.
                if (InitialConfiguration._SpecificConfig.UseLinkAPI)
                {
                    LinkApi.LinkApi LinkWebService = new LinkApi.LinkApi(ctx, InitialConfiguration);
                    LinkWebService.Sync(ctx, _Configuration.ResyncAll, _Configuration.ExportCatalogue, _Configuration.ExportStockEtPrix,
                        _Configuration.SyncClients, _Configuration.SyncClients || _Configuration.ImportVentes);
                    // Both totals use integer division by 1000, so 1999 is logged as 1.
                    ctx.Logs.Info("Synchronisation terminée ({0}ko envoyés, {1}ko reçus)", LinkWebService.StatsSent / 1000L, LinkWebService.StatsReceive / 1000L);
                    return;
                }

                PrestaShopWebService WebService = null;
                try
                {
                    WebService = new PrestaShopWebService(ctx, InitialConfiguration, false);
                }
                catch (Exception ex)
                {
                    throw new LException(ex, "Erreur à l'initialisation de la communication");
                }
                // A full resync only calls the Mark methods; nothing is transferred until the
                // matching step below runs. Each group of marks is gated by the same flag as its
                // step.
                if (_Configuration.ResyncAll)
                {
                    if (_Configuration.ExportCatalogue)
                    {
                        WebService.MarkSyncAllProducts();

                    }
                    if (_Configuration.ExportStockEtPrix)
                    {
                        WebService.MarkResyncAllStocks();
                        WebService.MarkSyncAllPromos();
                    }
                    if (_Configuration.SyncClients)
                    {
                        WebService.MarkResyncAll(WebService.PaysExporter);
                        WebService.MarkResyncAll(WebService.AdresseExporter);
                        WebService.MarkResyncAll(WebService.ClientExporter);
                    }
                }
                // Each step has its own try/catch that logs and carries on, so a failed client
                // sync still lets the sales, catalogue and stock steps run; the failure shows up
                // in the final status only through the log.
                if (_Configuration.SyncClients)
                {
                    try
                    {
                        WebService.SyncClients();
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(ex, "Erreur lors de la synchronisation des clients");
                    }
                }
                if (_Configuration.ImportVentes)
                {
                    try
                    {
                        WebService.ImportSales();
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(ex, "Erreur lors de l'importation des ventes");
                    }
                }
                // Depublication runs only if SyncProducts returned without throwing, since both
                // share one try block.
                if (_Configuration.ExportCatalogue)
                {
                    try
                    {
                        WebService.SyncProducts();
                        WebService.Depublication();
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(ex, "Erreur lors de l'exportation du catalogue");
                    }
                }
                if (_Configuration.ExportStockEtPrix)
                {
                    try
                    {
                        WebService.SyncStocks();
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(ex, "Erreur lors de la synchronisation des stocks et des prix");
                    }
                    // Vérifie la bonne configuration de l'option
                    bool optionPromos = ((WebService.Configuration._SpecificConfig.Options & PrestaShopWebSiteConfiguration.Option.EcartTotalHT) != 0);
                    // Promotions are synced only when the site Options include the EcartTotalHT
                    // flag, and only as part of the stock and price step.
                    if (optionPromos)
                    {
                        try
                        {
                            WebService.SyncPromos();
                        }
                        catch (Exception ex)
                        {
                            ctx.Logs.Error(ex, "Erreur lors de la synchronisation des soldes et promotions");
                        }
                    }
                }

                // Warnings count too, so a run where every step succeeded but one logged a warning
                // still sets IsError and gets the error message.
                OutArgs.IsError = (ctx.Logs.HasErrors || ctx.Logs.HasWarning);
                if (OutArgs.IsError == true)
                {
                    OutArgs.Message = LoadPack.Translate("La synchronisation avec PrestaShop a fait remonter une ou plusieurs erreurs. Consultez le journal pour obtenir d'avantage d'informations.");
                }
                else
                {
                    OutArgs.Message = LoadPack.Translate("La synchronisation avec PrestaShop s'est bien déroulée.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions that reach this point, such as the licence-count check or a
                // configuration or connection error, are logged once and rethrown to the caller.
                ctx.Logs.Error(ex);
                throw;
            }
            finally
            {
                ctx.Logs.Info("Fin de la synchronisation");
            }
        }

    }
}
