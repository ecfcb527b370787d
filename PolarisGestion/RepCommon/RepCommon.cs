/*
 * Declares shared value sets: one interface exposing a string Reference, and enumerations whose
 * integer values encode order states, stock movement codes, barcode kinds, units, display formats
 * and replication job settings. Most members carry a Description attribute holding a French
 * display label. A few enums are Flags sets meant to be combined bitwise, and a few mask members
 * extract low bits. No state or logic lives here. The numbers themselves are what gets stored or
 * compared, so renumbering a member changes which member an already stored number maps to.
 */
using System;
using System.ComponentModel;
using TemplateObjet;

namespace RepCommon
{
    /// <summary>
    /// Implementers only have to supply a getter for Reference; the interface offers no way to set
    /// it.
    /// </summary>
    public interface TChamp
    {
        string Reference { get; }
    }

    /// <summary>
    /// Obsolete without a message or error flag, so any use of this enum still compiles and only
    /// raises a warning.
    /// </summary>
    [Obsolete]
	public enum TypeCdeClient
    {
        [Description("Internet")]
        Internet = 0x00,
        [Description("Réservation")]
        Reservation = 0x01,
        [Description("Commande client")]
        Negoce = 0x02,
        [Description("Devis")]
        Devis = 0x03
    }

    /// <summary>
    /// Values are 0, 2, 4 and 8 rather than consecutive, and the type has no Flags attribute.
    /// Because Client is 0, a bitwise AND test can never detect it; compare with equality instead.
    /// </summary>
    public enum TypeClient
    {
        [Description("Client (Personne Physique)")]
        Client = 0,
        [Description("Prospect")]
		Prospect = 2,
        [Description("Personnel")]
        Personnel = 4,
        [Description("Client (Personne Morale)")]
        ClientMoral = 8
    }

    /// <summary>
    /// Mask (0x0F) covers the low four bits that hold the three kinds, so value &amp; Mask drops
    /// higher bits: 0x12 &amp; 0x0F gives 0x02, Service. Mask is the only member without a
    /// Description.
    /// </summary>
    public enum TypeModeles
    {
        [Description("Normal")]
        Normal = 0x00,
        [Description("Lot")]
        Lot = 0x01,
        [Description("Service")]
        Service = 0x02,
        Mask = 0x0F
    }

    /// <summary>
    /// The high byte picks the family: 0x0xx is season, 0x1xx is restock, 0x2xx is reception
    /// control. The low byte gives the state, and 0xFF marks the cancellation of that family. For
    /// example, RCA = 0x100 | 0x02, the restock counterpart of SCA.
    /// </summary>
    public enum TypeCde
    {
        [Description("SCD = Commande de saison")]
        SCD = 0x00,
        [Description("SCP = Commande de saison annulée partiellement")]
        SCP = 0x01,
        [Description("SCA = Commande de saison annulée")]
        SCA = 0x02,
        [Description("SCR = Commande entièrement reçue")]
        SCR = 0x03,
        [Description("SRP = Commande reçue et annulée")]
        SRP = 0x04,
        [Description("ASC = Annulation commande de saison")]
        ASC = 0xFF,

        [Description("RCD = Commande de réassort")]
        RCD = 0x100,
        [Description("RCP = Commande de réassort annulée partiellement")]
        RCP = 0x101,
        [Description("RCA = Commande de réassort annulée")]
        RCA = 0x102,
        [Description("RCR = Commande de réassort entièrement reçue")]
        RCR = 0x103,
        [Description("RRP = Commande de réassort reçue et annulée")]
        RRP = 0x104,
        [Description("ARC = Annulation Commande de réassort")]
        ARC = 0x1FF,

        /// <summary>
        /// The labels read CRC and ACR while the members are named PCD and APC, so the display text
        /// and the identifiers differ.
        /// </summary>
        [Description("CRC = Contrôle des réceptions des commandes")]
        PCD = 0x200,
        [Description("ACR = Annulation d'un contrôle des réceptions des commandes")]
        APC = 0x2FF
    }

	/// <summary>
	/// Codes fall into blocks: season receptions below 0x040, restock receptions up to 0x07f,
	/// adjustments and returns from 0x080 to 0x0ff, and price or label requests from 0x100. ABU,
	/// ARU and AAU take the last value of their block.
	/// </summary>
	public enum TypeMvt
    {
        [Description("LD = Réception directe de saison")]
        LD = 0x001,
        [Description("LC = Réception sur commande de saison")]
        LC = 0x002,
        [Description("LB = Réception de saison par codes barres")]
        LB = 0x003,
        [Description("LBD = Réception directe de saison par cb")]
        LBD = 0x00b,
        [Description("LBC = Réception sur commande de saison par cb")]
        LBC = 0x00c,
        [Description("RLC = Réception sur commandes de réassort")]
        RLC = 0x00d,

        [Description("ABU = Ajustement de bon de réception par l'utilisateur")]
        ABU = 0x03f,
        [Description("RBD = Réception directe de réassort par cb")]
        RBD = 0x043,
        [Description("RBC = Réception sur commande de réassort par cb")]
        RBC = 0x044,

        [Description("ARU = Ajustement de bon de réassort par l'utilisateur")]
        ARU = 0x07f,

        [Description("AT = Ajustement sur transferts")]
        AT = 0x080,
        [Description("RC = Rétrocession")]
        RC = 0x081,
        [Description("AE = Ajustement sur erreurs")]
        AE = 0x082,
        [Description("AI = Ajustement sur inventaires")]
        AI = 0x083,
        [Description("AV = Ajustement sur les ventes")]
        AV = 0x084,
        [Description("RF = Retour fournisseur")]
        RF = 0x085,
        [Description("RB = Retour fournisseur par codes barres")]
        RB = 0x086,
        [Description("ABE = Ajustement par codes barres")]
        ABE = 0x087,
        [Description("RS = Reprise de stock")]
        RS = 0x088,
        [Description("AN = Ajustement sur stock négatif")]
        AN = 0x089,
        [Description("LOT = Transfert des modèles dans les lots")]
        LOT = 0x08a, // les mouvements LOT correspondent au transfert de l'ensemble des modèles du magasin dans les lots
        [Description("ECL = Éclatement des lots vers leur modèle d'origine")]
        ECL = 0x08b, // les mouvements ECL correspondent à la remise en forme des modèles de départ lors de l'éclatement du lot
        [Description("RFD = Retour fournisseur des défectueux")]
        RFD = 0x08c,
        [Description("BDD = Bons pour destruction de défectueux")]
        BDD = 0x08d,
        [Description("SF = Ajustement sur stock fixe")]
        SF = 0x08e,
        [Description("ASM = Ajustement de stock du méta-central")]
        ASM = 0x08f,

        [Description("AAU = Ajustement d'un ajustement par l'utilisateur")]
        AAU = 0x0FF,

        [Description("CP = Changement de prix (PCF, PV)")]
        CP = 0x100,
        /// <summary>
        /// CPA (0x105) is declared before CT (0x101) to RP (0x104), so declaration order is not
        /// numeric order. Enum.GetValues returns them sorted by value, which puts CPA last.
        /// </summary>
        [Description("CPA = Changement de tarification fournisseur (PCF, PA et PV)")]
        CPA = 0x105,
        [Description("CT = Création de modèles avec tarification")]
        CT = 0x101,

        [Description("PS = Demande d'étiquettes de soldes")]
        PS = 0x102,
        [Description("ET = Demande d'étiquettes")]
        ET = 0x103,

        [Description("RP = Réception prévisionnelle")]
        RP = 0x104
    }

    public enum TypeTable
    {
        Table = 0,
        View = 1
    }

    public enum TypeUser
    {
        Vendeur = 0x00,
        Profil = 0x01
    }

    /// <summary>
    /// No explicit labels; the values run 0 to 11 without gaps.
    /// </summary>
    public enum TTypeDeCode
    {
        Ean13 = 0x00,
        Gencod = 0x01,
        CodeBizarre = 0x02,
        CarteFidelite = 0x03,
        CartePoint = 0x04,
        BonCadeau = 0x05,
        CarteVendeur =  0x06,
        Location = 0x07,
        Carte = 0x08,
        Bon  = 0x09,
        Doublon = 0x0A,
        CarteCadeaux = 0x0B
    }

    public enum TTypeVente
    {
        [Description("Normal")]
        Normal = 0x00,
        [Description("Location")]
        Location = 0x01
    }

    /// <summary>
    /// Beside its label, each member carries an EtiquetteType attribute holding a qualified field
    /// reference, a name and two string arrays. For Client, the first array lists two table names
    /// and the second lists three variants.
    /// </summary>
    public enum TypeEtiquette
    {
        [Description("Etiquette article")]
        [EtiquetteType("article.no_article", "custom_no_art", new string[] { "article" }, new string[] { "Normal", "Solde", "Promotion" })]
        Article = 0x00,
        [Description("Etiquette client")]
        [EtiquetteType("membre.no_membre", "Client", new string[] { "membre", "mailingmembre" }, new string[] { "Facturation", "Livraison", "Mailing" })]
        Client = 0x01
    }

    /// <summary>
    /// Exclus is decimal 10, not 0x10. default(TypeTaxe) is 0, which matches no named member.
    /// </summary>
    public enum TypeTaxe
    {
        [Description("Inclus")]
        Inclus = 0x01,
        [Description("Exclus")]
        Exclus = 10
    }

    /// <summary>
    /// Kept as a separate enum, so both values must be cast to int before masking. Value (0x07)
    /// keeps the three low bits, which cover TSaisieRecCde's 0 to 2: 0x0A &amp; 0x07 gives 0x02,
    /// Eclatement.
    /// </summary>
    public enum TSaisieRecCdeMask
    {
        Value = 0x07
    }

    public enum TSaisieRecCde
    {
        [Description("Normal")]
        Normal = 0x00,
        [Description("Multi-Magasins")]
        Multi_Magasin = 0x01,
        [Description("Éclatement")]
        Eclatement = 0x02
    }

    /// <summary>
    /// Null (0) means no unit. From ml to kl, each next member is ten times the previous unit.
    /// </summary>
    public enum UniteVolume
    {
        Null = 0x00,
        ml = 0x01,
        cl = 0x02,
        dl = 0x03,
        l = 0x04,
        dal = 0x05,
        hl = 0x06,
        kl = 0x07
    }

    /// <summary>
    /// From g to kg, each step is ten times the previous unit, but the step from kg to t is a
    /// factor of one thousand.
    /// </summary>
    public enum UnitePoid
    {
        Null = 0x00,
        g = 0x01,
        dag = 0x02,
        hg = 0x03,
        kg = 0x04,
        t = 0x05
    }

    /// <summary>
    /// From mm to km, each next member is ten times the previous unit.
    /// </summary>
    public enum UniteMettre
    {
        Null = 0x00,
        mm = 0x01,
        cm = 0x02,
        dm = 0x03,
        m = 0x04,
        dam = 0x05,
        hm = 0x06,
        km = 0x07
    }

    public enum UniteIngenieur
    {
        Null = 0x00,
        Normal = 0x01,
        k = 0x02,
        m = 0x03
    }

    public enum TypeDebit
    {
        Normal = 0x00,
        FraisDeCaisse = 0x01,
        Annulation = 0x02
    }

    public enum SystemeMetrique
    {
        [Description("Quantité")]
        Quantite = 0x00,
        [Description("Au mètre")]
        Mettre = 0x01,
        [Description("Au mètre carré (Non Fonctionnel)")]
        MettreCarre = 0x02,
        [Description("Au mètre cube (Non Fonctionnel)")]
        MettreCube = 0x03,
        [Description("Au poids")]
        Poid = 0x04,
        [Description("Au litre")]
        Litre = 0x05
    }

    public enum TypeQuarantaine
    {
        Disable = 0x00,
        Enable = 0x01,
    }

    /// <summary>
    /// Aucune is -1, and B to F take the implicit values 1 to 5. default(Tarification) is therefore
    /// A, not Aucune, so an unset field reads as tariff A.
    /// </summary>
    public enum Tarification
    {
        Aucune = -1,
        A = 0x00,
        B,
        C,
        D,
        E,
        F
    }

	public enum TypeSelecteur
	{
		[Description("Cadeaux")]
		Cadeaux = 0x00,
		[Description("Pourcentage du prix de l'article")]
		ArticleP100 = 0x01,
		[Description("Montant fixe")]
		ArticleFix = 0x02
	}

    public enum TypeInstruction
    {
        Client = 0x00,
        Replicateur = 0x01
    }

    public enum TypeAdresses : int
    {
        [Description("Facturation")]
        Facturation = 0x00,
        [Description("Livraison")]
        Livraison = 0x01
    }

    /// <summary>
    /// ReadWrite equals 3. Because Ignore is 0, HasFlag(Ignore) returns true for every value; test
    /// for it with equality.
    /// </summary>
    [Flags]
    public enum TypeRW
    {
        Ignore = 0x00,
        Read = 0x01,
        Write = 0x02,
        ReadWrite = Read | Write
    }

    /// <summary>
    /// Each member also carries an Icon attribute; None gives an empty icon name and Finished names
    /// a checked icon.
    /// </summary>
    public enum TypeVteCloture
    {
        [Description("Non"), Icon("")]
        None = 0x00,
        [Description("Oui"), Icon("IconChecked16")]
        Finished = 0x01
    }

    public enum TypeDocumment
    {
        Ticket = 0x00,
        Facture = 0x01
    }

    /// <summary>
    /// Numbering starts at 1, so default(TypeRemoteFile) is 0 and matches no member.
    /// TypeRemoteParam below follows the same rule.
    /// </summary>
    public enum TypeRemoteFile
    {
        [Description("Rapport personnalisé")]
        CustomReport = 0x01,
        [Description("Brique d'édition")]
        EMElement = 0x02,
        [Description("Analyse")]
        MrReport = 0x03,
        [Description("Ajout de colonne au browse")]
        AddBrowse = 0x04
    }

    public enum TypeRemoteParam
    {
        [Description("Fichier")]
        File = 0x01,
        [Description("Paramètre de base")]
        ParamBase = 0x02
    }

    namespace Formats
    {
        /// <summary>
        /// Each label gives the order in which the model code and the four levels are arranged.
        /// </summary>
        public enum TypeCritere
        {
            [Description("Code Modèles, Niveau 1, Niveau 2, Niveau 3, Niveau 4")]
            N1N2N3N4 = 0x00,
            [Description("Code Modèles, Niveau 2, Niveau 3, Niveau 4, Niveau 1")]
            N2N3N4N1 = 0x01,
            [Description("Code Modèles, Niveau 3, Niveau 2, Niveau 1, Niveau 4")]
            N3N2N1N4 = 0x02,
            [Description("Niveau 2, Code Modèles, Niveau 1, Niveau 3, Niveau 4")]
            N2MN1N3N4 = 0x03,
            [Description("Niveau 2, Code Modèles, Niveau 3, Niveau 1, Niveau 4")]
            N2MN3N1N4 = 0x04
        }
        /// <summary>
        /// The single bits are Modele 0x01, Critere 0x02, LibModele 0x08 and LibCritere 0x10; 0x04
        /// is unused. The combined literals are unions of these bits, for example 0x1B = 0x01 |
        /// 0x02 | 0x08 | 0x10 and 0x1A = 0x02 | 0x08 | 0x10.
        /// </summary>
        [Flags]
        public enum TypeModele
        {
            [Description("Modèle")]
            Modele = 0x01,
            [Description("Critères")]
            Critere = 0x02,
            [Description("Libellé modèle")]
            LibModele = 0x08,
            [Description("Libellé critère")]
            LibCritere = 0x10,
            [Description("Modèle et libellé modèle")]
            ModeleLibModele = Modele | LibModele,
            [Description("Modèle et critères")]
            ModeleCritere = Modele | Critere,
            [Description("Modèle et libellé critère")]
            ModeleLibCritere = 0x11,
            [Description("Modèle, critères et libellé critère")]
            ModeleCritereLibCritere = 0x13,
            [Description("Modèle, libellé modèle, critères et libellé critère")]
            ModeleLibModeleCritereLibCritere = 0x1B,
            [Description("Libellé modèle et critères")]
            LibModeleCritere = 0x0a,
            [Description("Libellé modèle et libellé critère")]
            LibModeleLibCritere = 0x18,
            [Description("Libellé modèles, critères et libellé critère")]
            LibModeleCritereLibCritere = 0x1A
        }
        public enum TypeVendeur
        {
            [Description("Code vendeur, nom et prénom")]
            Code_Nom_Prenom = 0x00,
            [Description("Code vendeur")]
            Code = 0x01,
            [Description("Nom et prénom")]
            Nom_Prenom = 0x02,
            [Description("Code vendeur et nom")]
            Code_Nom = 0x03,
            [Description("Code vendeur et prénom")]
            Code_Prenom = 0x04,
            [Description("Nom")]
            Nom = 0x05,
            [Description("Prénom")]
            Prenom = 0x06,
            [Description("Prénom et nom")]
            Prenom_Nom = 0x07,
            [Description("Code vendeur, prénom et nom")]
            Code_Prenom_Nom = 0x08,
        }

        /// <summary>
        /// Values are implicit from 0, so inserting a member anywhere but the end shifts every
        /// later number. The same holds for TypeMagasin.
        /// </summary>
        public enum TypeJourSemaine
        {
            [Description("Nom du jour entier")]
            Long,
            [Description("Nom du jour abrégé")]
            Court,
            [Description("Première lettre du nom")]
            UltraCourt
        }

        public enum TypeMagasin
        {
            [Description("Code magasin, nom du magasin")]
            CodeMag_NomMag,
            [Description("Code magasin, nom et ville du magasin")]
            CodeMag_NomMag_VilleMag,
            [Description("Code magasin, nom de la société et de la ville du magasin")]
            CodeMag_NomSoc_VilleMag,
            [Description("Nom de la société et de la ville du magasin")]
            NomSoc_VilleMag,
            [Description("Nom du magasin et de sa ville")]
            NomMag_VilleMag,
            [Description("Code du magasin")]
            CodeMag,
            [Description("Code magasin et ville du magasin")]
            CodeMagVille
        }
    }

    namespace Constantes
    {
        /// <summary>
        /// Standard to Secondary are single bits that can be combined. Tous is 0, so x &amp; Tous
        /// is always 0 and HasFlag(Tous) is always true; only equality identifies it.
        /// </summary>
        [Flags]
        public enum JobTypes
        {
            Standard = 0x01,
            Private = 0x02,
            BlockedToTLR = 0x04,
            Inventaire = 0x08,
            /// <summary>Travail secondaire : sans urgence, il passe après les travaux standard (resynchronisations).</summary>
            Secondary = 0x10,
            Tous = 0,
        }

        /// <summary>
        /// Implicit values 0 to 4 follow the labels from most to least urgent, so p &lt; Medium
        /// selects Urgent and High. NotInQueue (4) still sorts after Low in any numeric comparison.
        /// </summary>
        public enum RepPriorities
        {
            [Description("Urgente")]
            Urgent = 0,
            [Description("Haute")]
            High,
            [Description("Moyenne")]
            Medium,
            [Description("Basse")]
            Low,
            /// <summary>Hors file d'attente : le travail est appliqué tout de suite, sans attendre son tour.</summary>
            [Description("Immédiate, hors file d'attente")]
            NotInQueue
        }

        /// <summary>
        /// Each action or state is its own bit, so values combine. Blocked | Alerted gives 0x21,
        /// and None (0) means no bit is set.
        /// </summary>
        [Flags]
        public enum RepActions
        {
            [Description("Aucune")]
            None = 0x0,
            [Description("Suspension")]
            Blocked = 0x1,
            [Description("Réparation")]
            Repair = 0x02,
            [Description("Synchronisation")]
            Sync = 0x04,
            [Description("Restauration en récupérant les ventes")]
            RestoreAndImportSales = 0x08,
            [Description("Destruction et écrasement de la base")]
            DestroyAndRestore = 0x10,
            [Description("Une alerte a été postée")]
            Alerted = 0x20,
            [Description("En cours de synchronisation")]
            Syncing = 0x40,
            [Description("En cours de revue")]
            Repairing = 0x80,
        }
    }
}
