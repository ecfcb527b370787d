using System;
using System.Collections.Generic;
using TemplateObjet;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Réglages d'un site PrestaShop, enregistrés en XML dans si_site.params (racine &lt;PrestaShopXmlConfig&gt;).
	/// Un élément absent garde la valeur par défaut de son champ.
	/// </summary>
	public class PrestaShopXmlConfig : SerializableXml<PrestaShopXmlConfig>
	{
		/// <summary>Adresse du web service de la boutique (…/api/ : PrestaShopWebSiteConfiguration complète l'adresse de la boutique).</summary>
		public string URL = "";
		/// <summary>Clé du web service PrestaShop (identifiant Basic, mot de passe vide) ; mot de passe du module PolarisLink.</summary>
		public string APIKey = "";
		/// <summary>Langue PrestaShop des textes exportés ; négative : le pont ne crée pas ses fournisseurs.</summary>
		public int LangID = 1;
		/// <summary>Catégorie racine du catalogue exporté ; vide : celle que le pont trouve (accueil).</summary>
		public string RootCategoryID = "";
		/// <summary>Boutique PrestaShop (multiboutique) des stocks, commandes et prix spécifiques.</summary>
		public string ShopID = "1";
		/// <summary>
		/// Stored in the XML with the other fields; a missing element keeps Aucune.
		/// </summary>
		public PrestaShopSyncOptions Options = PrestaShopSyncOptions.Aucune;
		/// <summary>Motif des mouvements de stock envoyés (PrestaShop 1.4 : stock_movement_reasons).</summary>
		public string StockMvtReason = "";
		/// <summary>État de commande (order_states) à partir duquel une commande est importée en vente (2 : paiement accepté).</summary>
		public string ImportOrderState = "2";
		/// <summary>État donné aux commandes importées ; vide ou 0 : l'état n'est pas changé.</summary>
		public string ImportedOrderState = "";
		/// <summary>
		/// A missing element keeps Natural.
		/// </summary>
		public PrestaShopCatalogMethod CatalogMethod = PrestaShopCatalogMethod.Natural;
		/// <summary>Catégorie Polaris (1 à 4) exportée en catégories PrestaShop ; autre : rayons, familles et sous-familles.</summary>
		public int CategoryIndex = 0;
		/// <summary>Le site passe par le module PolarisLink (LinkApi) et non par le web service.</summary>
		public bool UseLinkAPI = false;
		/// <summary>Niveaux (1 à 4) qui, avec le modèle, définissent un produit PrestaShop.</summary>
		public int[] _ModeleDefinition = new int[0];
		/// <summary>Critère de date d'anniversaire des clients : colonnes membre.jjN, mmN, aaN.</summary>
		public int CritAnniv = 1;

		/// <summary>Caisse du magasin de référence qui reçoit les ventes du site.</summary>
		public int CodeCaisse = 1;
		/// <summary>Vendeur des ventes du site.</summary>
		public long NoVendeur = 0;
		/// <summary>Type des cartes créées aux clients du site ; 0 : le premier type de carte du magasin de référence.</summary>
		public long NoTypeCarte = 0;
		/// <summary>Sous-famille (code RFS) des lignes de vente sans article.</summary>
		public string CodeRFSDivers = "";
		/// <summary>Sous-famille (code RFS) des frais de port.</summary>
		public string CodeRFSFraisDePort = "";
		/// <summary>Sous-famille (code RFS) des frais d'emballage.</summary>
		public string CodeRFSEmballage = "";
		/// <summary>Mode de règlement Polaris (RG) pris quand un règlement PrestaShop n'a pas de correspondance.</summary>
		public long NoReglementSubstitution = 0;
		/// <summary>Règlements PrestaShop (nom du mode de paiement, ou voucher, remise_caisse, ajustement) et leur mode Polaris.</summary>
		public List<Reglement> Reglements = new List<Reglement>();
		/// <summary>Groupes de taxes Polaris et leur groupe de règles de taxes PrestaShop (tax_rule_groups).</summary>
		public List<GroupeTaxe> GroupesTaxes = new List<GroupeTaxe>();

		/// <summary>
		/// Un mode de paiement PrestaShop et le mode de règlement Polaris qui le reçoit.
		/// </summary>
		public class Reglement
		{
			/// <summary>
			/// Compared trimmed and without case by NoReglementParametre; null counts as "".
			/// </summary>
			public string Nom = "";
			/// <summary>
			/// 0 makes NoReglementParametre skip this entry, so the next entry with the same name
			/// can answer.
			/// </summary>
			public long NoReglement = 0;
		}

		/// <summary>
		/// Un groupe de taxes Polaris et son groupe de règles de taxes PrestaShop.
		/// </summary>
		public class GroupeTaxe
		{
			/// <summary>
			/// Several entries may share a number; the first one with a non-empty IdPrestaShop
			/// wins.
			/// </summary>
			public long NoGroupeTaxe = 0;
			public string IdPrestaShop = "";
		}

		/// <summary>
		/// Le groupe de règles de taxes PrestaShop du groupe de taxes Polaris ; "" s'il n'est pas paramétré, ou une
		/// exception si obligatoire.
		/// </summary>
		public string GetGroupeTaxeOnPrestaShop(long noGroupeTaxe, bool obligatoire)
		{
			// Entries with an empty id are skipped, so an unfilled duplicate does not hide a
			// filled one.
			foreach (GroupeTaxe groupe in GroupesTaxes)
				if (groupe.NoGroupeTaxe == noGroupeTaxe && !string.IsNullOrEmpty(groupe.IdPrestaShop))
					return groupe.IdPrestaShop;
			if (obligatoire)
				throw new LException("Le groupe de taxes Polaris n°{0} n'a pas de groupe de règles de taxes PrestaShop dans le paramétrage du site", noGroupeTaxe);
			return "";
		}

		/// <summary>
		/// Le mode de règlement Polaris paramétré pour ce nom de règlement PrestaShop (sans tenir compte de la casse
		/// ni des espaces autour) ; 0 s'il n'y en a pas.
		/// </summary>
		internal long NoReglementParametre(string nom)
		{
			string cherche = (nom ?? "").Trim();
			// The first entry with a non-zero mode and a matching name wins.
			foreach (Reglement reglement in Reglements)
				if (reglement.NoReglement != 0 && string.Equals((reglement.Nom ?? "").Trim(), cherche, StringComparison.OrdinalIgnoreCase))
					return reglement.NoReglement;
			return 0;
		}
	}
}
