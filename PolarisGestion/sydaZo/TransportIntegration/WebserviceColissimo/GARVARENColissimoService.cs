/*
 * Builds and sends the Colissimo label request for one shipped parcel. CreerEtiquette validates
 * the carrier settings and works out the weight. It builds the sender from the current store and
 * the addressee from the shipping address, then runs CmdGenerateLabel.Check. When Check has
 * created customs declarations, it loads the parcel's article lines with SQL, validates each one
 * and sets the declared shipping cost. It then hands the request to the inherited
 * GenerationEtiquette. Test sends a fixed recipient with TestMode switched on for the call.
 */
using InfosReaders;
using logger;
using LoadResources;
using ralrifen_GestionStock;
using sydaZo.GestionCdes;
using sydaZo.TransportIntegration.WebserviceColissimo;
using norroZo;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    [Obsolete]
    public class GARVARENColissimoService : AutoConfiguredColissimoService
    {
        public GARVARENColissimoService(IParamsValues userParams) : base(userParams)
        {
        }

        /// <summary>
        /// Sums unit price incl. tax times delivered quantity over the parcel lines. For example, 2
        /// × 15.00 + 1 × 10.00 gives 40.00; an empty parcel gives 0.
        /// </summary>
        private static decimal CalculValeurColis(ContexteMetier ctx, Colis colis)
        {
            decimal ValeurColis = 0;
            foreach (DetailColis detcol in colis)
                ValeurColis += detcol.DetailCdeClient.Pvuttc * detcol.QteLiv;
            return ValeurColis;
        }

        /// <summary>
        /// Verifie que la conversion nom de pays/iso3166a2 est possible, puis retourne le code 2 lettres ISO 3166/2
        /// </summary>
        /// <param name="pays">instance d'un MetierPays, pour lequel il faut determiner le code ISO3166/2</param>
        /// <returns>le code ISO 3166/2, sur deux lettres minuscules</returns>
        private static string ConversionPaysPolarisVersColissimo(MetierPays pays)
        {
            return ConversionPaysPolarisVersColissimo(pays.GetPaysPays(), pays.GetPaysProvince(), pays.GetPaysCodeISO3166a2());
        }

        /// <summary>
        /// A code that is given is returned as is, except "uk" and "gb", which become "u1". The
        /// comparison is case-sensitive, so "GB" is not mapped. Without a code, it throws
        /// ArgumentException naming the country, plus the province when one is set.
        /// </summary>
        private static string ConversionPaysPolarisVersColissimo(string pays, string province, string codePays)
        {
            if (codePays != "" && codePays != null)
            {
                if (codePays == "uk" || codePays == "gb")
                    return "u1";
                else
                    return codePays;
            }
            else
            {
                string nom_complet_pays = FormatString.UcFirst(pays);
                if (province != null && province.Trim() != "")
                    nom_complet_pays += ", " + FormatString.UcFirst(province);
                throw new ArgumentException(String.Format(@"impossible de trouver le code ISO 3166/2 du pays «{0}» : il faut le définir dans la fenêtre d'information du pays !", nom_complet_pays));
            }
        }

        /// <summary>
        /// Non-blank lines are pushed in order and popped from the top, so the last non-blank line
        /// lands in line2, the one before it in line1 and the first in line0. For example, "Bât A",
        /// "", "3 rue X" give line2 "3 rue X", line1 "Bât A" and line0 "". Inputs must not be null,
        /// or Trim throws.
        /// </summary>
        private static void ConversionAdressePolarisVersColissimo(string adresse1, string adresse2, string adresse3,
            out string line0, out string line1, out string line2)
        {
            Stack<string> adresses = new Stack<string>();
            line0 = "";
            line1 = "";
            line2 = "";
            if (adresse1.Trim() != "")
                adresses.Push(adresse1);
            if (adresse2.Trim() != "")
                adresses.Push(adresse2);
            if (adresse3.Trim() != "")
                adresses.Push(adresse3);
            if (adresses.Count > 0)
                line2 = adresses.Pop();
            if (adresses.Count > 0)
                line1 = adresses.Pop();
            if (adresses.Count > 0)
                line0 = adresses.Pop();
        }

        private Address CalculAdresseMagasin(ContexteMetier ctx, string no_magasin)
        {
            MetierMagasin mag = MetierMagasin.LoadFromMagasin(ctx, no_magasin);
            var pays = MetierPays.LoadFromPays(ctx, mag.GetMagasinNoPays().ToString());
            string line0, line1, line2;
            // Uses the first non-empty of the store's three phone numbers. The store country's
            // rules then decide whether it goes in mobileNumber or in phoneNumber.
            string tel = FormatString.PremiereChaineNonVide(mag.GetMagasinTel1(),
                mag.GetMagasinTel2(),
                mag.GetMagasinTel3());
            bool portable = pays.EstUnPortable(ctx, tel);
            ConversionAdressePolarisVersColissimo(mag.GetMagasinAdresse1(), mag.GetMagasinAdresse2(), mag.GetMagasinAdresse3(),
                out line0, out line1, out line2);
            // Postal code and city are required; each check throws LException naming the store.
            if (mag.GetMagasinCodePostal().Trim() == "")
                throw new LException("vous n'avez pas défini le code postal du magasin {0}", mag.GetMagasinNom());
            if (mag.GetMagasinVille().Trim() == "")
                throw new LException("vous n'avez pas défini la ville du magasin {0}", mag.GetMagasinNom());

            // The store is sent as an upper-cased company name with no person names.
            return new Address(mag.GetMagasinNom().ToUpper(), null, null,
                ConversionPaysPolarisVersColissimo(pays),
                line2, mag.GetMagasinCodePostal(),
                line0, line1,
                null,
                mag.GetMagasinVille(),
                portable ? null : tel,
                portable ? tel : null,
                null,
                null,
                mag.GetMagasinMail1());
        }

        private static MetierPays InfosPaysToMetierPays(ContexteMetier ctx, InfosPays pays)
        {
            // Rejects a missing country number, an unknown country, and a record that is still in
            // creation state, all with the same ArgumentException.
            if (pays.NoPays == null || pays.NoPays == "")
                throw new ArgumentException("pays introuvable");

            var mpays = MetierPays.LoadFromPays(ctx, pays.NoPays);

            if (mpays == null || mpays.IsCreation())
                throw new ArgumentException("pays introuvable");

            return mpays;
        }

        private Address CalculAdresseClient(ContexteMetier ctx, InfosAdresse adresse, InfosClient client)
        {
            string Line0, Line1, Line2;
            ConversionAdressePolarisVersColissimo(adresse.Adresse1, adresse.Adresse2, adresse.Adresse3,
                out Line0, out Line1, out Line2);

            bool PhoneIsMobile = false;
            string PhoneNumber = "";
            var pays = InfosPaysToMetierPays(ctx, adresse.Pays);
            // The shipping address phone wins when it is set. Otherwise, the country picks its
            // preferred mobile number from the client's two phones.
            if (adresse.Telephone != null && adresse.Telephone.Trim() != "")
            {
                PhoneNumber = adresse.Telephone;
                PhoneIsMobile = pays.EstUnPortable(ctx, PhoneNumber);
            }
            else
            {
                PhoneNumber = pays.ObtenirNumeroPortableDePreferenceParmi(ctx, client.Tel1, client.Tel2);
                PhoneIsMobile = pays.EstUnPortable(ctx, PhoneNumber);
            }
            if (adresse.CodePostal.Trim() == "")
                throw new LException("code postal du client non renseigné");
            if (adresse.Ville.Trim() == "")
                throw new LException("ville du client non renseigné");
            string raisonSociale = adresse.RaisonSociale.Trim();
            string prenom = client.Prenom.Trim();
            string nom = client.Nom.Trim();
            // When a company name exists, the person names are cleared so that only the company is
            // sent. An empty company name later becomes null inside Address.
            if (raisonSociale != "")
            {
                prenom = "";
                nom = "";
            }
            return new Address(raisonSociale,
                nom,
                prenom,
                ConversionPaysPolarisVersColissimo(pays),
                Line2, adresse.CodePostal,
                Line0, Line1,
                null,
                adresse.Ville,
                PhoneIsMobile ? null : PhoneNumber,
                PhoneIsMobile ? PhoneNumber : null,
                null,
                null,
                client.Email);
        }

        public static bool ColisEstCompatible(ContexteMetier ctx, Colis colis)
        {
            if (colis == null) return false;

            // Compatible only when the licence has the "colissimo" specific and the carrier's
            // parameters deserialise to a Colissimo setup with Colissimo settings present.
            if (!ctx.IOLicence.ContainsAllSpecifics("colissimo"))
                return false;

            TransportIntegrationParams pcfg = TransportIntegrationParams.LoadFromXML(colis.Transporteur.WebserviceParams);
            if (pcfg == null || pcfg.Type != TransportServiceType.WebserviceColissimo || pcfg.ParamsColissimo == null)
                return false;

            return true;
        }

        /// <summary>
        /// Run a test with default sender and recipient.
        /// </summary>
        public bool Test(ContexteMetier ctx, ParametresColissimoTransporteur cfg)
        {
            // TestMode is restored in finally, so a failing request does not leave it switched on.
            // True is returned only when GenerationEtiquette returns; any exception propagates.
            bool ancienTestMode = TestMode;
            try
            {
                TestMode = true;
                // Check is not called here, so the configured product code is sent unchanged and
                // no customs declarations are built.
                CmdGenerateLabel cmd = new CmdGenerateLabel(NumeroContrat, MotDePasse, FormatEtiquette,
                    new Letter(
                        new Service(cfg.TypeProduit, orderNo: null),
                        new Parcel(weight: 1, returnReceipt: false, nonMachinable: null),
                        new Sender(CalculAdresseMagasin(ctx, ctx.UserParams.No_Magasin)),
                        new Addressee(new Address("Société TEST", "DUBOIS", "Paul", "FR", "1 rue du Test", "75001", null, null, null, "PARIS", null, null, null, null, null, null))));

                GenerationEtiquette(cmd);

                return true;
            }
            finally
            {
                TestMode = ancienTestMode;
            }
        }

        public ReponseEtiquette CreerEtiquette(ContexteMetier ctx, InfosClient client, Colis colis)
        {
            try
            {
                // A parcel without a number, or whose carrier is not set up for Colissimo, is
                // rejected before any address or weight work.
                if (colis.NoColis == null || colis.NoColis == "")
                    throw new ArgumentException("le colis n'existe pas");
                TransportIntegrationParams pcfg = TransportIntegrationParams.LoadFromXML(colis.Transporteur.WebserviceParams);
                if (pcfg == null || pcfg.Type != TransportServiceType.WebserviceColissimo || pcfg.ParamsColissimo == null)
                    throw new ArgumentException("le colis n'est pas compatible avec l'envoi colissimo");

                ParametresColissimoTransporteur colissimo = pcfg.ParamsColissimo;
                decimal poids = colis.Poids;
                // Si pas de poids d'enregistré sur colis, faire le poids automatiquement
                if (poids <= 0 && pcfg.ParamsColissimo.PoidsAutomatique)
                    poids = pcfg.ParamsColissimo.PoidsEmballage + colis.CalculPoidsColisAutomatique(ctx);

                // Still no weight, even after automatic calculation, raises the missing-info
                // exception, which the catch below rethrows without wrapping.
                if (poids <= 0)
                    throw new TransportIntegrationMissingException(TransportIntegrationMissingException.MissingInfo.poids_colis, colis, null, String.Format("Poids du colis #{0} de la commande #{1}", colis.NoColis, colis.Commande.CodeCdeFormated));

                // Insurance is only requested when it is enabled and the product is DOS. The value
                // is the parcel's incl.-tax total, converted to hundredths by Parcel.
                CmdGenerateLabel cmd = new CmdGenerateLabel(NumeroContrat, MotDePasse, FormatEtiquette,
                    new Letter(
                        new Service(colissimo.TypeProduit, colis.Commande.CodeCdeFormated),
                        new Parcel(Math.Round(poids / 1000, 2), returnReceipt: false, nonMachinable: null,
                            // calculer la valeur du colis
                            insuranceValue: colissimo.Assurance && colissimo.TypeProduit == Produits.DOS ? CalculValeurColis(ctx, colis) : 0,
                            recommendationLevel: 0),
                        new Sender(CalculAdresseMagasin(ctx, ctx.UserParams.No_Magasin)),
                        new Addressee(CalculAdresseClient(ctx, colis.AdresseExpedition, client))
                        ));

                // valider et completer avant la génération
                cmd.Check();

                // Declarations exist here only when Check found a destination that needs customs.
                if (cmd.letter.customsDeclarations != null)
                {
                    int qte = 0;
                    // Columns: 0 the highest code of type 0 for the size, used as article
                    // reference; 1 model weight; 2 delivered quantity; 3 pvuttc divided by taxe1;
                    // 4 model code; 5 size label; 6–9 level labels. Column 10 is the HS code,
                    // taken from the model and falling back to sub-family, family, then rayon when
                    // empty. Columns 11–14 are the model number and the origin country's name,
                    // province and ISO code. The parcel number goes through Convert.ToInt64, so a
                    // non-numeric value throws FormatException.
                    ctx.SQLReader(String.Format(@"SELECT 
                                                    (SELECT MAX(code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = cc.no_critmod AND critcode.no_libtaille = lt.no_libtaille AND type = 0),
                                                    m.poids, c.qte_liv, d.pvuttc / d.taxe1, 
                                                    m.code_modele, lt.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle,
                                                    COALESCE(NULLIF(m.codedouane, ''), COALESCE(NULLIF(sous_famille.hscode, ''), COALESCE(NULLIF(famille.hscode, ''), rayon.hscode))), 
                                                    m.no_modele, p.pays, p.province, p.iso_3166a2
                                            FROM si_colisdet AS c
                                            LEFT JOIN si_detcdecli AS d ON(d.no_si_detcdecli = c.no_si_detcdecli)
                                            LEFT JOIN si_ligcdecli AS l ON(l.no_si_ligcdecli = d.no_si_ligcdecli)
                                            LEFT JOIN critmod AS cc ON(cc.no_critmod = l.no_critmod)
                                            LEFT JOIN modele AS m ON (m.no_modele = cc.no_modele) 
                                            LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)
                                            LEFT JOIN sous_famille ON (sous_famille.no_sous_famille = m.no_sous_famille) LEFT JOIN famille ON (famille.no_famille = sous_famille.no_famille) LEFT JOIN rayon ON (rayon.no_rayon = famille.no_rayon)
                                            LEFT JOIN article AS a ON (a.no_article = d.no_article)
                                            LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
                                            LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = cc.no_niveau1) LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cc.no_niveau2) LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = cc.no_niveau3) LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = cc.no_niveau4)
                                            WHERE c.no_si_colis = {0} AND m.no_modele IS NOT NULL", Convert.ToInt64(colis.NoColis)), r =>
                    {
                        // Lines with zero or negative quantity are skipped and not counted in qte.
                        int article_qte = r.DataReader.GetInt32(2);
                        if (article_qte > 0)
                        {
                            qte += article_qte;
                            // Weight per unit is the model weight divided by 1000 and rounded, for
                            // example 350 gives 0.35. A null origin country passes null, which the
                            // loop below reports as missing.
                            cmd.letter.customsDeclarations.contents.article.Add(new CustomsDeclarationsArticle(r.DataReader.GetString(0).Trim(),
                                r.DataReader.GetString(4),
                                r.DataReader.GetString(5),
                                r.DataReader.GetString(6),
                                r.DataReader.GetString(7),
                                r.DataReader.GetString(8),
                                r.DataReader.GetString(9),
                                Math.Round(r.DataReader.GetDecimal(3), 2),
                                Math.Round(r.DataReader.GetDecimal(1) / 1000, 2),
                                r.DataReader.GetInt32(2),
                                colis.Commande.SiteInternet.Magasin.Monnaie.CodeISO4217Alpha,
                                r.DataReader.GetString(10),
                                r.DataReader.GetString(11),
                                // tous les articles du colis doivent avoir un pays
                                r.DataReader.GetString(12) == null ? null :
                                    ConversionPaysPolarisVersColissimo(r.DataReader.GetString(12), r.DataReader.GetString(13), r.DataReader.GetString(14))
                                ));
                        }
                    });

                    // Checks run in list order and throw at the first article with any gap. The
                    // exception carries every flag found on that article, with its model number
                    // and its reference plus description.
                    TransportIntegrationMissingException.MissingInfo missing = TransportIntegrationMissingException.MissingInfo.none;
                    foreach (CustomsDeclarationsArticle art in cmd.letter.customsDeclarations.contents.article)
                    {
                        if (art.weight <= 0)
                            missing |= TransportIntegrationMissingException.MissingInfo.poids;
                        if (art.hsCode == null || art.hsCode.Trim() == "")
                            missing |= TransportIntegrationMissingException.MissingInfo.hscode;
                        if (art.originCountry == null || art.originCountry.Trim() == "")
                            missing |= TransportIntegrationMissingException.MissingInfo.country;
                        if (missing != TransportIntegrationMissingException.MissingInfo.none)
                            throw new TransportIntegrationMissingException(missing, colis, art.no_modele, art.artref + " - " + art.description);
                    }

                    cmd.letter.customsDeclarations.contents.category.value = "3";
                    cmd.letter.service.returnTypeChoice = "2";
                    // Shipping cost incl. tax is prorated by this parcel's quantity over the order
                    // quantity: 12.00 × 2 / 6 gives 4.00, sent as "400" in hundredths. A zero
                    // order quantity throws DivideByZeroException, which the catch below wraps.
                    decimal total_cost = Math.Round(colis.Commande.TotalFraisDePortTTC * qte / colis.Commande.QteCde, 2);
                    // colissimo n'accepte pas une valeur declarée a 0
                    if (total_cost <=0)
                        total_cost = (decimal)0.01;

                    cmd.letter.service.totalAmount = Math.Round(total_cost * 100, 0).ToString();
                }

                // top départ !
                return GenerationEtiquette(cmd);
            }
            catch (TransportIntegrationMissingException)
            {
                // Missing-data exceptions pass through unchanged so that callers can tell which
                // information to complete; any other failure is wrapped in UEG_Exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new UEG_Exception(ex, 0, LoadPack.StringFormat("impossible de générer une étiquette colissimo"));
            }
        }

    }
    
}
