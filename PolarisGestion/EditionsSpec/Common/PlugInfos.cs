/*
 * Supplies a plugin's fixed name, five scheduled-task entries and a large tree of configuration
 * categories and parameters, all built through overrides of PlugIns.Plugin. GetEntries builds a
 * new array on each call, pairing each task class (given by typeof) with a configuration control
 * that is named only by a type-name string, a translated group label and, for three of the five,
 * an array of licence rights. SetParamsList first lets the base class fill Params, then adds
 * label-printing options, movement-document options, loyalty-card printer settings and
 * report-selection parameters. Parameters point to their category only by string id, so each id
 * must match its category exactly. Every category this method uses is added before the parameters
 * that name it, except "Client", which the method uses without adding it.
 */
namespace EditionsSpec.Common
{
	/// <summary>
	/// Overrides three members of PlugIns.Plugin: the name, the task entries and the parameter
	/// list. The class declares no fields, so each override rebuilds its result from literals on
	/// every call.
	/// </summary>
	public class PlugInfos : PlugIns.Plugin
	{
		/// <summary>
		/// Returns a constant, so every call gives the same name whatever the state of the
		/// application.
		/// </summary>
		protected override string GetName()
		{
			return "EditionsSpec";
		}

		/// <summary>
		/// Builds five PluginCronTache entries in a fixed order. Each one takes a translated
		/// display label, the task type, a configuration-control type name and a translated group
		/// label. The last three also take a rights array. Because the array is created on each
		/// call, callers never share one instance, and changing it on one side does not affect the
		/// other.
		/// </summary>
		protected override PlugIns.PluginEntry[] GetEntries()
		{
			// The third argument of each entry is a plain string rather than a typeof expression,
			// so the compiler does not check it. Renaming or moving that control class leaves this
			// string unchanged. The first four names sit under CronDesigner.CronTabConfControls,
			// while the fifth points into Factures.Facturation. The first two entries pass no
			// rights array, and the other three each pass an array holding exactly one right from
			// LoadResources.CSTRights.
			return new PlugIns.PluginEntry[]
			{
				new PlugIns.PluginCronTache(
					LoadResources.LoadPack.Translate("Brouillard/Feuille de journée"),
					typeof (EditionsSpec.Cron.EditBrouillard),
					"CronDesigner.CronTabConfControls.ArgsBrouillardConf",
					LoadResources.LoadPack.Translate("Editions")
					),
				new PlugIns.PluginCronTache(
					LoadResources.LoadPack.Translate("Générer des bons de mouvements de stock"),
					typeof (EditionsSpec.Cron.EditBon),
					"CronDesigner.CronTabConfControls.ArgsBonsConf",
					LoadResources.LoadPack.Translate("Editions")
					),
				new PlugIns.PluginCronTache(
					LoadResources.LoadPack.Translate("Générer la balance clients"),
					typeof (EditionsSpec.Cron.EditBalanceClients),
					"CronDesigner.CronTabConfControls.ArgsBalanceClientsConf",
					LoadResources.LoadPack.Translate("Editions"),
					new IOLicence.CSTRights[] { LoadResources.CSTRights.BALANCE_COMPTABLE }
					),
				new PlugIns.PluginCronTache(
					LoadResources.LoadPack.Translate("Exportation des photos des modeles"),
					typeof (EditionsSpec.Cron.ExportPhotosModele),
					"CronDesigner.CronTabConfControls.ArgsExportPhotosModeleConf",
					LoadResources.LoadPack.Translate("Import - Export"),
					new IOLicence.CSTRights[] { LoadResources.CSTRights.MODELE_ECRAN }
					),
                new PlugIns.PluginCronTache(
                    LoadResources.LoadPack.Translate("Edition de factures"),
                    typeof(EditionsSpec.Cron.EditFactures),
                    "Factures.Facturation.ArgsPrintFacturesConf",
                    LoadResources.LoadPack.Translate("Editions"),
                    new IOLicence.CSTRights[] { LoadResources.CSTRights.FACTURE_CLIENT	 }
                    )
			};
		}

		/// <summary>
		/// Fills Params in a fixed sequence: the base parameters first, then label options,
		/// movement-document options, card settings, and finally report choices for movement
		/// documents, client documents and till documents. Every Param call passes, in order, the
		/// category id, the key, the translated label, the ParamType, the default, the
		/// ParamLocation and a description. In every call the default's runtime type matches its
		/// ParamType: bool for BOOL, int for INTEGER, string for TEXT and System.Drawing.Font for
		/// FONT. Changing one of the two without the other breaks that pairing.
		/// </summary>
		public override void SetParamsList(TemplateObjet.ParamsControl.ParamsSet Params)
		{
			// Runs before any addition, so the base class's categories and parameters are already
			// in Params when the categories below are attached under parent ids such as
			// "OptionsGenerales" and "Client".
			base.SetParamsList (Params);
			
			// ETIQUETTES
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("OptionsGenerales","ETQ_CONF",LoadResources.LoadPack.Translate("Paramètres d'édition par défaut des étiquettes")));
			// Every etq_conf_* key belongs to the ETQ_CONF category added just above and uses
			// ParamLocation.InConsole. All the BOOL entries default to false except
			// etq_conf_autosolde. Several of these entries pass a translated empty string as their
			// description.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_sp",LoadResources.LoadPack.Translate("Saut de page"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("Saute une page à chaque nouvel élément de tri principal")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_cutmarque",LoadResources.LoadPack.Translate("Générer une planche différente pour chaque marque"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_cutmagasin",LoadResources.LoadPack.Translate("Générer une planche différente pour chaque magasin"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_intercalaire",LoadResources.LoadPack.Translate("Générer une étiquette intercalaire"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("Imprime une étiquette contenant les informations basiques du bons à chaque changement de modèle")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_ordre_bl",LoadResources.LoadPack.Translate("Editer dans l'ordre des bons, si applicable"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("Imprime les étiquettes dans l'ordre de sortie des bons duquel elles sont générées")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_no2ndprice",LoadResources.LoadPack.Translate("Pas de second prix sur l'étiquette"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_imoney",LoadResources.LoadPack.Translate("Intervertir les monnaies"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_nocb",LoadResources.LoadPack.Translate("Ne pas éditer les codes barres"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
            // The only label option that defaults to true, so with no stored value the solde/promo
            // label behaviour is on.
            Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF", "etq_conf_autosolde", LoadResources.LoadPack.Translate("Editer les étiquettes de solde/promo lorsque le modèle est en solde/promo"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InConsole, LoadResources.LoadPack.Translate("")));
            Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_nopage",LoadResources.LoadPack.Translate("Faire figurer la pagination sur les planches"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			// Both TEXT options here, etq_conf_sort and etq_conf_etqint, use the same default text
			// "0*4*1". This method only stores that text and does not read or parse it.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_sort",LoadResources.LoadPack.Translate("Tri des étiquettes"),TemplateObjet.ParamsControl.ParamType.TEXT,"0*4*1",TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("ETQ_CONF","etq_conf_etqint",LoadResources.LoadPack.Translate("Etiquettes intercalaires"),TemplateObjet.ParamsControl.ParamType.TEXT,"0*4*1",TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("")));
			// BONS
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("OptionsGenerales","Bons",LoadResources.LoadPack.Translate("Edition des bons")));
			// Both sub-categories use "Bons" as their parent, the category added on the line
			// above, which creates a two-level tree under "OptionsGenerales".
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("Bons","BonsInfos",LoadResources.LoadPack.Translate("Informations présentées")));
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("Bons","BonsTInfos",LoadResources.LoadPack.Translate("Informations des bons de transfert")));
			// The BI_* keys go under "BonsInfos" and the BTI_* keys under "BonsTInfos". Each Param
			// names its category itself, so the two BTI_* entries added in the middle of the BI_*
			// list still land in their own category. These BI_* parameters pass a plain empty
			// string as the description, without Translate.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PAUHT",LoadResources.LoadPack.Translate("Afficher le prix d'achat unitaire"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PVUHT",LoadResources.LoadPack.Translate("Afficher le prix de vente unitaire"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PAHT",LoadResources.LoadPack.Translate("Présenter le total d'achat"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PVTTC",LoadResources.LoadPack.Translate("Présenter le total vente théorique"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			// Defaults to false, so unless it is set, the label asks for the plain purchase price
			// rather than the weighted average one.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PAMP",LoadResources.LoadPack.Translate("Utiliser le prix d'achat moyen pondéré au lieu du prix d'achat"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_DateLiv",LoadResources.LoadPack.Translate("Afficher les dates de livraisons"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_Mult",LoadResources.LoadPack.Translate("Présenter le coefficient multiplicateur"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_LibMod",LoadResources.LoadPack.Translate("Inclure le libellé modèle dans la présentation"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_LibCrit",LoadResources.LoadPack.Translate("Inclure le libellé critère dans la présentation"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_LibCats",LoadResources.LoadPack.Translate("Inclure les libellés des catégories si existants"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_Marque",LoadResources.LoadPack.Translate("Inclure les informations fournisseur"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_FullRFS",LoadResources.LoadPack.Translate("Utiliser le libellé complet des sous-familles"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_MonnaieSec",LoadResources.LoadPack.Translate("Faire figurer le prix en seconde monnaie si possible"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_PrixPromo",LoadResources.LoadPack.Translate("Faire figurer les prix promos"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_TraPrixRec",LoadResources.LoadPack.Translate("Faire figurer les prix de réceptions sur les transferts"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_TraHT",LoadResources.LoadPack.Translate("Prix HT sur les bons de transferts"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,""));
			// Both BTI_* entries carry a translated description that explains the effect of the
			// choice, unlike most BI_* entries.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsTInfos","BTI_MPPV",LoadResources.LoadPack.Translate("Utiliser les PVHT au lieu de PVTTC"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InConsole,LoadResources.LoadPack.Translate("Lorsque sélectionné, les bons de transfert afficheront leur prix de vente en hors-taxe au lieu de toutes taxes")));
			// Uses ParamLocation.InMagasin, while every other BonsInfos and BonsTInfos entry uses
			// InConsole or InAdvancedConsole. This entry defaults to true.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsTInfos","BTI_PAsurPreuve",LoadResources.LoadPack.Translate("Faire figurer les PA sur les preuves de transfert"),TemplateObjet.ParamsControl.ParamType.BOOL,true,TemplateObjet.ParamsControl.ParamLocation.InMagasin,LoadResources.LoadPack.Translate("Lorsque sélectionné, les preuves de transfert afficheront les informations relatives aux prix d'achats des marchandises")));
			// These three entries use ParamLocation.InAdvancedConsole. BI_COMMENTS is a BOOL
			// switch, and the two INTEGER entries that follow default to 10 (comment area size in
			// lines, per its label) and 8 (header font size).
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_COMMENTS",LoadResources.LoadPack.Translate("Zone de commentaire sur les bons"),TemplateObjet.ParamsControl.ParamType.BOOL,false,TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_COMMENTS_SIZE",LoadResources.LoadPack.Translate("Zone de commentaire : taille (en lignes)"),TemplateObjet.ParamsControl.ParamType.INTEGER,10,TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole,""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("BonsInfos","BI_ADRESSE_FONTSIZE",LoadResources.LoadPack.Translate("Taille des caractères pour les informations de l'entête"),TemplateObjet.ParamsControl.ParamType.INTEGER,8,TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole,""));
			// Attached to the "Client" category, which this method does not create. This entry
			// sits beside the card-printer category added on the next line rather than inside it,
			// and it uses ParamLocation.InImprimante.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("Client", "cf-use-windows-printer", LoadResources.LoadPack.Translate("Sortir les cartes de fidélité sur imprimante Windows"), TemplateObjet.ParamsControl.ParamType.BOOL, false, TemplateObjet.ParamsControl.ParamLocation.InImprimante, "")); 
			// Uses the constructor overload that also takes a layout value, cast to int from
			// ParamCategory.Layout.MULTI_COLUMN_LAYOUT, plus a translated label and an empty
			// trailing string. Its id contains a space and is repeated as a literal in each of the
			// following parameters, so all the copies must stay identical.
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("Client", "Cartes PEEBLE", (int)TemplateObjet.ParamsControl.ParamCategory.Layout.MULTI_COLUMN_LAYOUT , LoadResources.LoadPack.Translate("Configuration des cartes de fidélité PEEBLE"), ""));
			// The on/off switch and the printer name both use ParamLocation.InImprimante. The
			// printer name is TEXT with an empty default. All the remaining card settings use
			// ParamLocation.InAdvancedConsole.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("Cartes PEEBLE", "cf-peeble-use-printer", LoadResources.LoadPack.Translate("Sortir les cartes de fidélité sur imprimante Peeble"), TemplateObjet.ParamsControl.ParamType.BOOL, false, TemplateObjet.ParamsControl.ParamLocation.InImprimante, "")); 
			Params.AddParam(new TemplateObjet.ParamsControl.Param("Cartes PEEBLE", "cf-peeble-printer", LoadResources.LoadPack.Translate("Nom de l'imprimante sur laquelle sortir les cartes"), TemplateObjet.ParamsControl.ParamType.TEXT, "", TemplateObjet.ParamsControl.ParamLocation.InImprimante, ""));
			// Per its label, this flag decides whether the four position strings below are read as
			// millimetres or as thousandths of an inch. This method stores the numbers unchanged
			// either way.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("Cartes PEEBLE", "cf-peeble-use-mm", LoadResources.LoadPack.Translate("Les mesures sont en mm. plutôt qu'en 1/1000 de pouces"), TemplateObjet.ParamsControl.ParamType.BOOL, false, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			// The four *-show flags all default to true, so by default every text element appears
			// on the card. Each flag pairs with a *-font and a *-pos entry that share the same
			// middle word (nom, valid, avert, codecarte).
			Params.AddParam (new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-nom-show", LoadResources.LoadPack.Translate ("Afficher nom client"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate ("Afficher le nom du client sur la carte")));
			Params.AddParam (new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-valid-show", LoadResources.LoadPack.Translate ("Afficher date de validité"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate ("Afficher la date de validité sur la carte")));
			Params.AddParam (new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-avert-show", LoadResources.LoadPack.Translate ("Afficher texte d'avertissement"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate ("Afficher le texte d'avertissement")));
			Params.AddParam (new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-codecarte-show", LoadResources.LoadPack.Translate ("Afficher code carte"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate ("Afficher le code de la carte")));
			// Each FONT default is a new System.Drawing.Font of size 12 in the generic sans-serif
			// family. The Font(FontFamily, float) constructor measures that size in points. Each
			// of the four calls creates its own Font object.
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-nom-font", LoadResources.LoadPack.Translate("Police pour le nom du client"), TemplateObjet.ParamsControl.ParamType.FONT, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12), TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-valid-font", LoadResources.LoadPack.Translate("Police pour la date de validité"), TemplateObjet.ParamsControl.ParamType.FONT, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12), TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-avert-font", LoadResources.LoadPack.Translate("Police pour l'avertissement"), TemplateObjet.ParamsControl.ParamType.FONT, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12), TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-codecarte-font", LoadResources.LoadPack.Translate("Police pour le code carte"), TemplateObjet.ParamsControl.ParamType.FONT, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12), TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			// Each position is TEXT holding four comma-separated integers, so this method does not
			// check the format or the range. Whatever reads these values must split and parse
			// them.
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-nom-pos", LoadResources.LoadPack.Translate("Position du nom du client"), TemplateObjet.ParamsControl.ParamType.TEXT, "21, 500, 3286, 271", TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-valid-pos", LoadResources.LoadPack.Translate("Position de la date de validité"), TemplateObjet.ParamsControl.ParamType.TEXT, "104, 1583, 3104, 208", TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			// The two literals are joined at compile time into one string with the same four
			// comma-separated numbers, but with no space after the second comma.
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-avert-pos", LoadResources.LoadPack.Translate("Position de l'avertissement"), TemplateObjet.ParamsControl.ParamType.TEXT, "21, 333" + ",3286, 260", TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));
			Params.AddParam(new TemplateObjet.ParamsControl.Param ("Cartes PEEBLE", "cf-peeble-codecarte-pos", LoadResources.LoadPack.Translate("Position du code de la carte"), TemplateObjet.ParamsControl.ParamType.TEXT, "21, 896, 3286, 583", TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, ""));

			// CUSTOM REPORTS
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("", "custom-reports", LoadResources.LoadPack.Translate("Rapports personnalisés"), "EditionPrivee"));
			// All report categories pass "EditionPrivee" as their last argument. The root category
			// on the line above uses an empty parent id, so it sits at the top level rather than
			// under "OptionsGenerales". These two sub-categories hold movement-document reports
			// and client-document reports.
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("custom-reports", "custom-reports-bon", LoadResources.LoadPack.Translate("Bons (commandes, réceptions, ...)"), "EditionPrivee"));
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("custom-reports", "custom-reports-client", LoadResources.LoadPack.Translate("Documents clientèles (devis, facture, cartes)"), "EditionPrivee"));

			// The three USE_LG_FOR_* switches default to true and their labels start with "*". The
			// first description starts with a space, so it does not match its label text exactly.
			Params.AddParam(new TemplateObjet.ParamsControl.Param("custom-reports-bon", "USE_LG_FOR_CDE", LoadResources.LoadPack.Translate("* Utiliser les bons de commande fournisseurs classiques"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate(" Utiliser les bons de commande fournisseurs classiques")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("custom-reports-bon", "USE_LG_FOR_REC", LoadResources.LoadPack.Translate("* Utiliser les bons de réception fournisseurs classiques"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate("Utiliser les bons de réception fournisseurs classiques")));
			Params.AddParam(new TemplateObjet.ParamsControl.Param("custom-reports-bon", "USE_LG_FOR_TRA", LoadResources.LoadPack.Translate("* Utiliser les bons de transferts classiques"), TemplateObjet.ParamsControl.ParamType.BOOL, true, TemplateObjet.ParamsControl.ParamLocation.InAdvancedConsole, LoadResources.LoadPack.Translate("Utiliser les bons de transferts classiques")));
			// Enum.GetValues returns the values ordered by their underlying numbers, so the report
			// variants are added type by type in that order.
			foreach(ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt Type in System.Enum.GetValues(typeof(ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt)))
			{
				// Aucun is skipped, so it gets no report parameters at all.
				if(Type != ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt.Aucun)
				{
					// The key prefix is built from the enum's underlying integer, not its name.
					// For a type whose value is 3, the prefix is "BON_CR_TYPE3_" and the keys run
					// from BON_CR_TYPE3_1 to BON_CR_TYPE3_9. Renumbering or reordering the enum
					// therefore gives the same movement type different keys.
					string Prefix = "BON_CR_TYPE"+System.Convert.ToInt32(Type).ToString()+"_";
					// The loop runs for i = 1 to 9, which gives nine variants for each movement
					// type other than Aucun.
					for(int i=1;i<10;i++)
					{
						// Reset to empty on every pass, so any variant the switch below does not
						// handle gets an empty default id.
						string ReportDefaultId = "";

						// Only variant 1 can receive a preset default. Variants 2 to 9 always get
						// an empty id.
						if(i==1)
						{
							// Only Commande, Reception and Transfert have a case here. Any other
							// type falls through with the empty id, so even its first variant has
							// no preset default.
							switch(Type)
							{
								case ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt.Commande:
									ReportDefaultId = "{84ce4e59-c614-494b-b692-97d0352dca80}";
									break;
								case ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt.Reception:
									ReportDefaultId = "{8a1538f9-cb95-4681-8cf6-e8b0f8837287}";
									break;
								case ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt.Transfert:
									ReportDefaultId = "{8d3430df-380d-4749-bcb6-14b263da08ad}";
									break;
							}
						}

						// The label comes from StringFormat with the type's enum description and
						// the variant number. For variant 2 of a type described as X, this gives
						// «X» - Variante n°2. The result of CreateParamsForReport goes to AddParam
						// under "custom-reports-bon".
						Params.AddParam(CustomReports.CustomReport.CreateParamsForReport(Prefix+i.ToString(),LoadResources.LoadPack.StringFormat("Bon de type «{0}» - Variante n°{1}",TemplateObjet.EnumDescription.ReturnDescription(Type),i),"custom-reports-bon",ReportDefaultId));	
					}
				}							
			}
				
			// Invoice reports follow one key pattern: FACTURE_ + kind (DETAIL, GROS, INTERNE) +
			// optional _INT + optional tax or country suffix + _ + variant number, for example
			// FACTURE_GROS_INT_TVH_1. Each group of four gives DETAIL two variants and GROS and
			// INTERNE one each. This first group has no suffix.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_1",LoadResources.LoadPack.Translate("Facture de vente au détail"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b01}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b01}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_1",LoadResources.LoadPack.Translate("Facture de vente en gros"),"custom-reports-client","{070c3a10-0baf-4c50-9ce3-35180b36c2fc}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_1",LoadResources.LoadPack.Translate("Facture de vente interne"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b02}"));

			// Every _INT invoice key in this method, this group and the matching group after each
			// suffix, passes an empty default report id, while its non-_INT counterpart passes a
			// braced identifier.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne"),"custom-reports-client",""));

			// The TPS group repeats the four-key layout of the base group with the suffix _TPS and
			// its own braced default ids.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPS_1",LoadResources.LoadPack.Translate("Facture de vente au détail (TPS)"),"custom-reports-client","{F1E0E12D-710F-40B8-A619-46058F33F10A}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPS_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (TPS)"),"custom-reports-client","{14B70789-B13B-4C64-9321-2316959DFD09}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_TPS_1",LoadResources.LoadPack.Translate("Facture de vente en gros (TPS)"),"custom-reports-client","{E0D1F717-1C77-487A-9A76-6D1E168B1009}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_TPS_1",LoadResources.LoadPack.Translate("Facture de vente interne (TPS)"),"custom-reports-client","{350E5DBB-AAC7-4496-A113-70B1273BEBAD}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPS_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (TPS)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPS_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (TPS)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_TPS_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (TPS)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_TPS_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (TPS)"),"custom-reports-client",""));

			// The TPSTVP group uses the same layout with the suffix _TPSTVP.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPSTVP_1",LoadResources.LoadPack.Translate("Facture de vente au détail (TPSTVP)"),"custom-reports-client","{CDB7F88F-21CB-4D58-BB97-D8505FB4419A}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPSTVP_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (TPSTVP)"),"custom-reports-client","{5AA234D8-3EB4-4DC8-81B9-2E88E2C6874A}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_TPSTVP_1",LoadResources.LoadPack.Translate("Facture de vente en gros (TPSTVP)"),"custom-reports-client","{A9E2A656-F3F3-4433-93F7-F7FAD9C3121E}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_TPSTVP_1",LoadResources.LoadPack.Translate("Facture de vente interne (TPSTVP)"),"custom-reports-client","{60BEE412-011F-434C-906E-6D75BD406AD3}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPSTVP_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (TPSTVP)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPSTVP_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (TPSTVP)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_TPSTVP_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (TPSTVP)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_TPSTVP_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (TPSTVP)"),"custom-reports-client",""));
			
			// The TVH group uses the same layout with the suffix _TVH.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TVH_1",LoadResources.LoadPack.Translate("Facture de vente au détail (TVH)"),"custom-reports-client","{81390611-6BED-47E7-824A-2142F2F26D4B}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TVH_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (TVH)"),"custom-reports-client","{26F2A1FF-2D53-46CD-8955-3541B2F48916}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_TVH_1",LoadResources.LoadPack.Translate("Facture de vente en gros (TVH)"),"custom-reports-client","{66928379-27A1-4491-8F95-2EB65A9E0384}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_TVH_1",LoadResources.LoadPack.Translate("Facture de vente interne (TVH)"),"custom-reports-client","{3161F6F5-14FE-4A0B-A2DE-B014CA6D7564}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TVH_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (TVH)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TVH_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (TVH)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_TVH_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (TVH)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_TVH_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (TVH)"),"custom-reports-client",""));

			// The TPSTVQ group uses the same layout with the suffix _TPSTVQ.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture de vente au détail (TPSTVQ)"),"custom-reports-client","{0C080672-0944-443D-9338-CD271D2D2B55}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_TPSTVQ_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (TPSTVQ)"),"custom-reports-client","{C9FB4660-C36D-4665-8F1B-40FD315BD23D}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture de vente en gros (TPSTVQ)"),"custom-reports-client","{FD239341-C6A9-485A-AE91-405693CF89DD}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture de vente interne (TPSTVQ)"),"custom-reports-client","{7646FB24-6542-413A-8EA4-DA88407F1FB5}}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (TPSTVQ)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_TPSTVQ_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (TPSTVQ)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (TPSTVQ)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_TPSTVQ_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (TPSTVQ)"),"custom-reports-client",""));

			// From here the suffix is a country name in capitals (SUISSE, BELGIQUE, LUXEMBOURG)
			// instead of a tax code, with the same four-key layout and an _INT copy for each.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_SUISSE_1",LoadResources.LoadPack.Translate("Facture de vente au détail (SUISSE)"),"custom-reports-client","{01984D6B-7A84-4502-92B2-589159A99D3A}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_SUISSE_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (SUISSE)"),"custom-reports-client","{506FF7A5-257D-4681-B5A1-04B34BF1E88A}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_SUISSE_1",LoadResources.LoadPack.Translate("Facture de vente en gros (SUISSE)"),"custom-reports-client","{20C7BB1F-5AA4-4FDB-96E4-3125A1F04891}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_SUISSE_1",LoadResources.LoadPack.Translate("Facture de vente interne (SUISSE)"),"custom-reports-client","{62ECE896-3360-465B-94C8-5487667E2EE9}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_SUISSE_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (SUISSE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_SUISSE_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (SUISSE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_SUISSE_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (SUISSE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_SUISSE_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (SUISSE)"),"custom-reports-client",""));

			// The BELGIQUE group follows the same four-plus-four layout, again with empty defaults
			// on its _INT keys.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture de vente au détail (BELGIQUE)"),"custom-reports-client","{2B4646FA-058B-4B02-8934-2DF4E47A8818}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_BELGIQUE_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (BELGIQUE)"),"custom-reports-client","{10CC7038-95F7-4E15-BA34-B49B9E1832B8}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture de vente en gros (BELGIQUE)"),"custom-reports-client","{DA823EB6-CBA9-4DF2-B9BF-CA03BBE528BE}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture de vente interne (BELGIQUE)"),"custom-reports-client","{D6ED8916-73D6-4F46-9C54-A6BB29B0B319}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (BELGIQUE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_BELGIQUE_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (BELGIQUE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (BELGIQUE)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_BELGIQUE_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (BELGIQUE)"),"custom-reports-client",""));

			// The LUXEMBOURG group is the last invoice group. Its keys follow the pattern even
			// though the GROS label text differs in wording.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture de vente au détail (LUXEMBOURG)"),"custom-reports-client","{D27D9B8B-A65A-4EA7-AD88-4354730963CC}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_LUXEMBOURG_2",LoadResources.LoadPack.Translate("Second format de la facture de vente au détail (LUXEMBOURG)"),"custom-reports-client","{59E32417-96F5-4D81-82FD-A5EA8C715C0D}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture de vente en gro (LUXEMBOURG)s"),"custom-reports-client","{6C082E84-D3CE-4E41-BB62-106B5A6E55F0}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture de vente interne (LUXEMBOURG)"),"custom-reports-client","{A6139DB2-6E11-45A2-BF5D-4318C8449A9F}"));			

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture internationale de vente au détail (LUXEMBOURG)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_DETAIL_INT_LUXEMBOURG_2",LoadResources.LoadPack.Translate("Second format de la facture internationale de vente au détail (LUXEMBOURG)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_GROS_INT_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture internationale de vente en gros (LUXEMBOURG)"),"custom-reports-client",""));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("FACTURE_INTERNE_INT_LUXEMBOURG_1",LoadResources.LoadPack.Translate("Facture internationale de vente interne (LUXEMBOURG)"),"custom-reports-client",""));

			// Client documents (reservation, order, receipt, quote) have one key each, with no
			// variant number. Each passes a fixed braced default id to CreateParamsForReport.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_RESERVATION_CLIENT",LoadResources.LoadPack.Translate("Bon de réservation clientèle"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b05}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_COMMANDE_CLIENT",LoadResources.LoadPack.Translate("Bon de commande client"),"custom-reports-client","{e050c995-e6ca-481c-a8c5-6240128131c5c015}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_RECEPTION_CLIENT",LoadResources.LoadPack.Translate("Bon de réception client"),"custom-reports-client","{c029199a-55c1-4506-8010-5e7cdae7beca32bg}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_DEVIS_CLIENT",LoadResources.LoadPack.Translate("Format des devis clients"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b04}"));			

			// The default loyalty-card, prepaid-card ticket and service ticket formats also go
			// under "custom-reports-client".
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("CARTE_FIDELITE_DEFAUT",LoadResources.LoadPack.Translate("Format par défaut des cartes de fidélité"),"custom-reports-client","{97785c92-dc29-4efd-9629-88cfcd21d6b00}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CARTE_PREPAYEE_DEFAUT",LoadResources.LoadPack.Translate("Format de ticket de carte pré-payée"),"custom-reports-client","{340f8cc9-741e-4982-afcd-c4cdd6278471}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_SERVICE_DEFAUT",LoadResources.LoadPack.Translate("Format de ticket de service"),"custom-reports-client","{5c7ed59a-bd8d-46b8-8a97-71028dfca636}"));

			// This category is added at this point, after all the client reports, and before the
			// first parameter that names "custom-reports-caisse". It sits under "custom-reports"
			// with the same "EditionPrivee" argument as its siblings.
			Params.AddCategory(new TemplateObjet.ParamsControl.ParamCategory("custom-reports","custom-reports-caisse",LoadResources.LoadPack.Translate("Documents de caisse"),"EditionPrivee"));
			// Till ticket formats come in pairs: TICKET_CAISSE_DEFAUT and
			// TICKET_CAISSE_SANSPRIX_DEFAUT. Each suffixed pair (TPS, TPSTVP, TVH, TPSTVQ, SUISSE,
			// BELGIQUE, LUXEMBOURG) puts the suffix after _DEFAUT, unlike the invoice keys, which
			// put it before the variant number.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut"),"custom-reports-caisse","{f867c36a-1f24-49d5-9230-ae240938193e}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut"),"custom-reports-caisse","{6b0e16b1-79d1-4d47-8418-b4cd16a78b34}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_TPS",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (TPS)"),"custom-reports-caisse","{281228ed-b5b9-442d-871e-4d0de7e494dd}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_TPS",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (TPS)"),"custom-reports-caisse","{2fdc9733-0836-4f2d-828d-5e6d2925a8e8}"));

			// The keys use TPSTVP with no separator, while the label shows TPS+TVP. Code that
			// builds these keys from a tax code must use the key form, not the label form.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_TPSTVP",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (TPS+TVP)"),"custom-reports-caisse","{556fa317-5cf3-4d01-8efd-5ef814c57f6e}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_TPSTVP",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (TPS+TVP)"),"custom-reports-caisse","{52d3e458-4738-47f7-b6f8-113bae4d4353}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_TVH",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (TVH)"),"custom-reports-caisse","{fe6179b7-0ac4-4974-9054-cd2a2e676a5c}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_TVH",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (TVH)"),"custom-reports-caisse","{a2387dc3-e475-4fd9-a073-681d1f91a311}"));
			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_TPSTVQ",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (TPS+TVQ)"),"custom-reports-caisse","{731fb04b-402b-41d3-97b7-ba22cec22aca}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_TPSTVQ",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (TPS+TVQ)"),"custom-reports-caisse","{b0c92060-b48b-4cde-9be9-5559e721cf09}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_SUISSE",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (Suisse)"),"custom-reports-caisse","{e94cde07-6638-4b48-95f9-047a51ff705f}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_SUISSE",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (Suisse)"),"custom-reports-caisse","{f5dce967-491e-44eb-82d9-746b46dbb516}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_BELGIQUE",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (Belgique)"),"custom-reports-caisse","{1a57865c-2ad4-4d2f-855a-137a07d675b0}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_BELGIQUE",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (Belgique)"),"custom-reports-caisse","{7cc84273-f2ed-496b-a6dc-b88f3e4c242e}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_DEFAUT_LUXEMBOURG",LoadResources.LoadPack.Translate("Format de ticket de caisse par défaut (Luxembourg)"),"custom-reports-caisse","{70B2C713-5C8D-480B-B0CB-F6C4232623F4}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TICKET_CAISSE_SANSPRIX_DEFAUT_LUXEMBOURG",LoadResources.LoadPack.Translate("Format de ticket de caisse sans prix par défaut (Luxembourg)"),"custom-reports-caisse","{B33FC999-1BDB-4261-A295-328BC4A52617}"));

			// These single-key till formats (till roll, sales edition, defective-item ticket,
			// cheque, ticket-printer document, deferred cheque) each carry a fixed braced default
			// id.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BANDE_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format de la bande de caisse"),"custom-reports-caisse","{a27941c7-3b14-4807-a5c4-033494b6ad76}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("VENTES_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format de l'édition des ventes"),"custom-reports-caisse","{30e6e3f4-aaef-4d7c-a291-58c6fc31fae9}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("MSG_DEFECTUEUX_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket d'article défectueux"),"custom-reports-caisse","{cb71698c-1029-4318-b390-ecaaef08d1f5}"));

			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("CHEQUE_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format d'édition des chèques"),"custom-reports-caisse","{a86bfa06-11a0-4023-aba9-33e48c76bec4}"));

			// Together with the line below, covers documents printed on the ticket printer:
			// BON_CAISSE_DEFAUT and the deferred-cheque format.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format d'édition des bons sur imprimante ticket"),"custom-reports-caisse","{575e75bc-427c-4f15-8111-76797a500c91}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_CHEQUEDIFF_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format d'édition de chèque differé"),"custom-reports-caisse","{5eee2d9d-7877-4334-8065-df7a5632a155}"));

			// All five SAISIE_BARRE_*_CAISSE_DEFAUT keys share one pattern. The middle word (PRIX,
			// INV, REC, MVT, TRA) names the barcode entry ticket it selects, per the labels.
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("SAISIE_BARRE_PRIX_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket de saisie de changement de prix par codes barres"),"custom-reports-caisse","{8695f367-091c-448f-90a6-d1e0ee9c3afd}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("SAISIE_BARRE_INV_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket de saisie d'inventaire par codes barres"),"custom-reports-caisse","{79cb04ce-de66-4187-b057-e90f73d81f3f}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("SAISIE_BARRE_REC_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket de saisie de réception par codes barres"),"custom-reports-caisse","{3a673e91-456f-40e7-bb14-86efd3f8fca1}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("SAISIE_BARRE_MVT_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket de saisie de retour fournisseur par codes barres"),"custom-reports-caisse","{976676ab-88d7-4205-83c4-a4b4b1fe84b1}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("SAISIE_BARRE_TRA_CAISSE_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket de saisie de transfert par codes barres"),"custom-reports-caisse","{078fe3ca-3736-490d-98a3-3e049977e166}"));			

			// Covers the transfer ticket format, followed by ticket versions of documents whose
			// full-page versions appear under "custom-reports-client".
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("TRANSFERT_TICKET_DEFAUT",LoadResources.LoadPack.Translate("Format du ticket d'impression des transferts"),"custom-reports-caisse","{172ec27d-afa4-4196-b4fa-326a9171c830}"));

			// The key adds _TICKET to BON_DEVIS_CLIENT, and the same is done for the client order
			// and reservation keys below. This keeps them apart from the full-page keys of the
			// same name in "custom-reports-client".
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_DEVIS_CLIENT_TICKET",LoadResources.LoadPack.Translate("Format du ticket d'impression des devis clients"),"custom-reports-caisse","{C6A9E897-53EA-40CA-96DA-15AAD243F94E}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("INTERNET_CDE_BONCDE_TICKET",LoadResources.LoadPack.Translate("Format du ticket d'impression des commandes internets"),"custom-reports-caisse","{9EC152A7-38EE-4985-B6B6-F5971108769E}"));			
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_COMMANDE_CLIENT_TICKET",LoadResources.LoadPack.Translate("Format du ticket d'impression des commandes clients"),"custom-reports-caisse","{1281B2F7-81B3-4867-9E8C-BA60F758B6F2}"));
			Params.AddParam(CustomReports.CustomReport.CreateParamsForReport("BON_RESERVATION_CLIENT_TICKET",LoadResources.LoadPack.Translate("Format du ticket d'impression des réservations"),"custom-reports-caisse","{E23B76B7-93FB-4071-B6BD-CEEFD72A01F0}"));			

		}
	}
}
