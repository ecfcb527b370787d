-- Schéma de la base Polaris (PostgreSQL 15) : les tables et colonnes que lit ou écrit le programme.
-- Chaque table métier a sa clé no_<table>, sa colonne quarantaine et t_lastmodif tenue à jour.
SET client_min_messages = warning;

CREATE OR REPLACE FUNCTION t_lastmodif() RETURNS trigger AS $$
BEGIN
	NEW.t_lastmodif := clock_timestamp();
	RETURN NEW;
END
$$ LANGUAGE plpgsql;

-- Utilisateurs et groupes de profils
CREATE TABLE profil (
	no_profil bigserial PRIMARY KEY,
	utilisateur text,
	no_magasin bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER profil_lastmodif BEFORE INSERT OR UPDATE ON profil FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Paramètres utilisateur (ParamsUtilisateur) : la valeur d'une clé pour un profil, ou celle de l'installation (no_profil NULL)
CREATE TABLE params_utilisateur (
	no_params_utilisateur bigserial PRIMARY KEY,
	no_profil bigint,
	cle text NOT NULL,
	valeur text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER params_utilisateur_lastmodif BEFORE INSERT OR UPDATE ON params_utilisateur FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE groupe_profils (
	no_groupe_profils bigserial PRIMARY KEY,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER groupe_profils_lastmodif BEFORE INSERT OR UPDATE ON groupe_profils FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE groupe_profils_composition (
	no_groupe_profils_composition bigserial PRIMARY KEY,
	no_groupe_profils bigint,
	no_profil bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER groupe_profils_composition_lastmodif BEFORE INSERT OR UPDATE ON groupe_profils_composition FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Accès applicatifs (MetierAppAccess) et applications externes (MetierAppExterne)
CREATE TABLE app_access (
	no_app_access bigserial PRIMARY KEY,
	title text,
	guid text,
	pin_code integer,
	pin_validity timestamp,
	no_rep_replicateur bigint,
	options text,
	suspended integer NOT NULL DEFAULT 0,
	app_secret text,
	app_id integer,
	no_profil bigint,
	shared_key text,
	rights text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER app_access_lastmodif BEFORE INSERT OR UPDATE ON app_access FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE app_externe (
	no_app_externe bigserial PRIMARY KEY,
	nom text,
	guid text,
	code_pin integer,
	cle_acces text,
	no_profil bigint,
	options text,
	status integer,
	type_application integer,
	type_bind integer,
	association_date timestamp,
	remplace_guid text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER app_externe_lastmodif BEFORE INSERT OR UPDATE ON app_externe FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Messagerie interne (MetierMsg) : le message, une ligne par destinataire, ses pièces jointes
CREATE TABLE msg (
	no_msg bigserial PRIMARY KEY,
	expediteur text,
	sujet text,
	corps text,
	dossier text,
	priorite integer NOT NULL DEFAULT 0,
	date_envoi timestamp,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER msg_lastmodif BEFORE INSERT OR UPDATE ON msg FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE msg_destinataire (
	no_msg_destinataire bigserial PRIMARY KEY,
	no_msg bigint NOT NULL REFERENCES msg,
	destinataire text NOT NULL,
	lu integer NOT NULL DEFAULT 0,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE INDEX msg_destinataire_destinataire ON msg_destinataire (destinataire);
CREATE TRIGGER msg_destinataire_lastmodif BEFORE INSERT OR UPDATE ON msg_destinataire FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE msg_attachement (
	no_msg_attachement bigserial PRIMARY KEY,
	no_msg bigint NOT NULL REFERENCES msg,
	nom text,
	donnees bytea,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER msg_attachement_lastmodif BEFORE INSERT OR UPDATE ON msg_attachement FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- File des messages à distribuer par le serveur (UMessage.Send, UMessageHandler) ; etat 1 = rejeté
CREATE TABLE umessage (
	no_umessage bigserial PRIMARY KEY,
	expediteur text,
	sender_name text,
	system_name text,
	sender text,
	sujet text,
	corps text,
	dossier text,
	priorite integer NOT NULL DEFAULT 0,
	destinataires text NOT NULL,
	etat integer NOT NULL DEFAULT 0,
	rejets text
);

CREATE TABLE umessage_attachement (
	no_umessage_attachement bigserial PRIMARY KEY,
	no_umessage bigint NOT NULL REFERENCES umessage,
	nom text,
	donnees bytea
);

-- Tâches planifiées du service (RepGestionBase.Replication.CronTabHandler) : classe CronTache, arguments XML, options
-- CronTabOptions ; periode en minutes entre deux exécutions, 0 pour une seule ; résultat de la dernière exécution
CREATE TABLE cron_tache (
	no_cron_tache bigserial PRIMARY KEY,
	libelle text NOT NULL DEFAULT '',
	classe text NOT NULL,
	args text,
	options integer NOT NULL DEFAULT 0,
	prochaine_execution timestamp,
	periode integer NOT NULL DEFAULT 0,
	derniere_execution timestamp,
	erreur boolean NOT NULL DEFAULT false,
	message text,
	journal text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER cron_tache_lastmodif BEFORE INSERT OR UPDATE ON cron_tache FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Travaux en file du service (RepCommon.RepQueuedWork) : etat 0 en attente, 1 en cours, 2 fait, 3 en erreur
CREATE TABLE rep_queued_work (
	no_rep_queued_work bigserial PRIMARY KEY,
	process_type text NOT NULL,
	classe text NOT NULL,
	xml text NOT NULL,
	execution_date timestamp NOT NULL,
	etat integer NOT NULL DEFAULT 0,
	message text
);

-- Réplication GARVAREN (sydaZo.IPSIO) : fonctions SQL et tables que lisent les pushers et garvarenPushToServer

-- ARRAY_ACCUM(x) : agrégat qui range les valeurs dans un tableau (comme array_agg, mais '{}' et non NULL sans ligne)
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');

-- ADDSTR(a, sep, b) : a || sep || b, en sautant la partie NULL ou vide (et sans séparateur) ; NULL si les deux le sont
CREATE OR REPLACE FUNCTION addstr(a text, sep text, b text) RETURNS text AS $$
	SELECT CASE
		WHEN COALESCE(a, '') = '' THEN b
		WHEN COALESCE(b, '') = '' THEN a
		ELSE a || COALESCE(sep, '') || b
	END
$$ LANGUAGE sql IMMUTABLE;

-- SDIV(a, b) : division sans erreur, a / b ; 0 quand b vaut 0, NULL quand a ou b est NULL
CREATE OR REPLACE FUNCTION sdiv(a numeric, b numeric) RETURNS numeric AS $$
	SELECT CASE WHEN b = 0 THEN 0 ELSE a / b END
$$ LANGUAGE sql IMMUTABLE STRICT;

-- ConvertToDate('aaaa-m-j') : la date de ces année, mois et jour ; NULL si une partie manque ou si la date n'existe pas
CREATE OR REPLACE FUNCTION converttodate(amj text) RETURNS date AS $$
BEGIN
	RETURN make_date(split_part(amj, '-', 1)::integer, split_part(amj, '-', 2)::integer, split_part(amj, '-', 3)::integer);
EXCEPTION WHEN data_exception THEN
	RETURN NULL;
END
$$ LANGUAGE plpgsql IMMUTABLE;

-- Sites GARVAREN (garvarenPushToServer._LoadConfig, garvarenPusherConfig) ; garvaren_sync écrit par la machine d'états, checkpoint pour LinkApi
CREATE TABLE si_site (
	no_si_site bigserial PRIMARY KEY,
	main_domain_name text,
	auth_id text,
	site_type integer,
	garvaren_sync integer,
	no_magasin bigint,
	stock_method integer,
	stock_differe integer,
	libelle text,
	no_profil bigint,
	no_si_template bigint,
	no_sequencephoto bigint,
	payment_config text,
	params text,
	title text,
	description text,
	keywords text,
	newproducts_days integer,
	closed integer,
	contact_mail text,
	flags integer,
	checkpoint text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_site_lastmodif BEFORE INSERT OR UPDATE ON si_site FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_template (
	no_si_template bigserial PRIMARY KEY,
	path text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_template_lastmodif BEFORE INSERT OR UPDATE ON si_template FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Magasins, monnaies et publication des magasins par site
CREATE TABLE magasin (
	no_magasin bigserial PRIMARY KEY,
	code_magasin text,
	nom text,
	adresse1 text,
	adresse2 text,
	adresse3 text,
	code_postal text,
	ville text,
	no_pays bigint,
	tel1 text,
	tel2 text,
	tel3 text,
	fax text,
	mail1 text,
	no_monnaies bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER magasin_lastmodif BEFORE INSERT OR UPDATE ON magasin FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE monnaies (
	no_monnaies bigserial PRIMARY KEY,
	symbole text,
	nom text,
	code_int text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER monnaies_lastmodif BEFORE INSERT OR UPDATE ON monnaies FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_magasin (
	no_si_magasin bigserial PRIMARY KEY,
	no_magasin bigint,
	no_si_site bigint,
	published integer,
	libelle text,
	no_sequencephoto bigint,
	description text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_magasin_lastmodif BEFORE INSERT OR UPDATE ON si_magasin FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Pays ; format_tel_mobile : formats des portables séparés par ; (# = un chiffre), ex. 06########;07######## (FormatString.IsPhone)
-- iso_3166a2 : code ISO 3166-1 alpha-2 en minuscules, ex. fr (étiquettes Colissimo)
CREATE TABLE pays (
	no_pays bigserial PRIMARY KEY,
	pays text,
	province text,
	codeiso text,
	iso_3166a2 text,
	format_tel_mobile text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER pays_lastmodif BEFORE INSERT OR UPDATE ON pays FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Photos et séquences de photos (diaporamas)
CREATE TABLE photo (
	no_photo bigserial PRIMARY KEY,
	md5 text,
	size integer,
	image bytea,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER photo_lastmodif BEFORE INSERT OR UPDATE ON photo FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE sequencephoto (
	no_sequencephoto bigserial PRIMARY KEY,
	nom text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER sequencephoto_lastmodif BEFORE INSERT OR UPDATE ON sequencephoto FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE listesequencephoto (
	no_listesequencephoto bigserial PRIMARY KEY,
	no_sequencephoto bigint,
	no_photo bigint,
	index integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER listesequencephoto_lastmodif BEFORE INSERT OR UPDATE ON listesequencephoto FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Collections et catégories 1 à 4, avec leurs textes par site
-- Saisons des modèles (caractéristique envoyée par l'exportation PrestaShop des informations étendues)
CREATE TABLE saison (
	no_saison bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER saison_lastmodif BEFORE INSERT OR UPDATE ON saison FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE collection (
	no_collection bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER collection_lastmodif BEFORE INSERT OR UPDATE ON collection FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE categorie1 (
	no_categorie1 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER categorie1_lastmodif BEFORE INSERT OR UPDATE ON categorie1 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_categorie1 (
	no_si_categorie1 bigserial PRIMARY KEY,
	no_categorie1 bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	description text,
	smart_url text,
	summary text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_categorie1_lastmodif BEFORE INSERT OR UPDATE ON si_categorie1 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE categorie2 (
	no_categorie2 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER categorie2_lastmodif BEFORE INSERT OR UPDATE ON categorie2 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_categorie2 (
	no_si_categorie2 bigserial PRIMARY KEY,
	no_categorie2 bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	description text,
	smart_url text,
	summary text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_categorie2_lastmodif BEFORE INSERT OR UPDATE ON si_categorie2 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE categorie3 (
	no_categorie3 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER categorie3_lastmodif BEFORE INSERT OR UPDATE ON categorie3 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_categorie3 (
	no_si_categorie3 bigserial PRIMARY KEY,
	no_categorie3 bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	description text,
	smart_url text,
	summary text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_categorie3_lastmodif BEFORE INSERT OR UPDATE ON si_categorie3 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE categorie4 (
	no_categorie4 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER categorie4_lastmodif BEFORE INSERT OR UPDATE ON categorie4 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_categorie4 (
	no_si_categorie4 bigserial PRIMARY KEY,
	no_categorie4 bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	description text,
	smart_url text,
	summary text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_categorie4_lastmodif BEFORE INSERT OR UPDATE ON si_categorie4 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Rayons, familles, sous-familles, avec leurs textes par site
CREATE TABLE rayon (
	no_rayon bigserial PRIMARY KEY,
	code_rayon text,
	libelle text,
	hscode text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER rayon_lastmodif BEFORE INSERT OR UPDATE ON rayon FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_rayon (
	no_si_rayon bigserial PRIMARY KEY,
	no_rayon bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	ordre integer,
	smart_url text,
	summary text,
	description text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_rayon_lastmodif BEFORE INSERT OR UPDATE ON si_rayon FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE famille (
	no_famille bigserial PRIMARY KEY,
	no_rayon bigint,
	code_famille text,
	code_rf text,
	libelle text,
	hscode text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER famille_lastmodif BEFORE INSERT OR UPDATE ON famille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_famille (
	no_si_famille bigserial PRIMARY KEY,
	no_famille bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	ordre integer,
	smart_url text,
	summary text,
	description text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_famille_lastmodif BEFORE INSERT OR UPDATE ON si_famille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE sous_famille (
	no_sous_famille bigserial PRIMARY KEY,
	no_famille bigint,
	code_rfs text,
	code_sous_famille text,
	libelle text,
	hscode text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER sous_famille_lastmodif BEFORE INSERT OR UPDATE ON sous_famille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_sous_famille (
	no_si_sous_famille bigserial PRIMARY KEY,
	no_sous_famille bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	ordre integer,
	smart_url text,
	summary text,
	description text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_sous_famille_lastmodif BEFORE INSERT OR UPDATE ON si_sous_famille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Marques ; photo, smart_url, summary, description(2) seulement dans si_marque (lues sans alias par garvarenPusherMarque)
CREATE TABLE marque (
	no_marque bigserial PRIMARY KEY,
	nom text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER marque_lastmodif BEFORE INSERT OR UPDATE ON marque FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_marque (
	no_si_marque bigserial PRIMARY KEY,
	no_marque bigint,
	no_si_site bigint,
	libelle text,
	no_sequencephoto bigint,
	smart_url text,
	summary text,
	description text,
	description2 text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_marque_lastmodif BEFORE INSERT OR UPDATE ON si_marque FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Groupes de thèmes, thèmes (tags) et thèmes des modèles
CREATE TABLE groupetheme (
	no_groupetheme bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER groupetheme_lastmodif BEFORE INSERT OR UPDATE ON groupetheme FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE theme (
	no_theme bigserial PRIMARY KEY,
	no_groupetheme bigint,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER theme_lastmodif BEFORE INSERT OR UPDATE ON theme FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_theme (
	no_si_theme bigserial PRIMARY KEY,
	no_theme bigint,
	no_si_site bigint,
	libelle text,
	smart_url text,
	summary text,
	description text,
	no_sequencephoto bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_theme_lastmodif BEFORE INSERT OR UPDATE ON si_theme FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Classifications des modèles (arbre par no_classificationlien), catégories PrestaShop du pont LinkApi
CREATE TABLE classification (
	no_classification bigserial PRIMARY KEY,
	no_classificationlien bigint,
	libelle text,
	t_niveau integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER classification_lastmodif BEFORE INSERT OR UPDATE ON classification FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Classifications publiées par site (lues par garvarenSite.CopySite)
CREATE TABLE si_classification (
	no_si_classification bigserial PRIMARY KEY,
	no_classification bigint,
	no_si_site bigint,
	no_sequencephoto bigint,
	libelle text,
	description text,
	smart_url text,
	summary text,
	ordre integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_classification_lastmodif BEFORE INSERT OR UPDATE ON si_classification FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE thememodele (
	no_thememodele bigserial PRIMARY KEY,
	no_modele bigint,
	no_theme bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER thememodele_lastmodif BEFORE INSERT OR UPDATE ON thememodele FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Modèles et leurs textes par site ; taxes et taux (date_debut/date_fin seulement dans tauxtaxe, lues sans alias)
-- taxe.ordre : RepCommon.TypeTaxe (1 taxe incluse dans le prix, 10 taxe exclue) ; tauxtaxe.date : date d'effet du taux
-- modele.poids en grammes ; codedouane (sinon hscode de la sous-famille, de la famille, du rayon) : code tarifaire harmonisé ; no_pays : pays d'origine
CREATE TABLE modele (
	no_modele bigserial PRIMARY KEY,
	no_sous_famille bigint,
	no_marque bigint,
	no_categorie1 bigint,
	no_categorie2 bigint,
	no_categorie3 bigint,
	no_categorie4 bigint,
	encombrement numeric,
	code_modele text,
	libelle text,
	ecotaxeht numeric,
	no_groupe_taxe bigint,
	flag integer,
	poids integer,
	volume integer[],
	no_classification bigint,
	codedouane text,
	no_pays bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER modele_lastmodif BEFORE INSERT OR UPDATE ON modele FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_modele (
	no_si_modele bigserial PRIMARY KEY,
	no_modele bigint,
	no_si_site bigint,
	libelle text,
	description text,
	home_rating integer,
	summary text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_modele_lastmodif BEFORE INSERT OR UPDATE ON si_modele FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE taxe (
	no_taxe bigserial PRIMARY KEY,
	no_groupe_taxe bigint,
	no_pays bigint,
	ordre integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER taxe_lastmodif BEFORE INSERT OR UPDATE ON taxe FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE tauxtaxe (
	no_tauxtaxe bigserial PRIMARY KEY,
	no_taxe bigint,
	taux numeric,
	date_debut date,
	date_fin date,
	date date,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER tauxtaxe_lastmodif BEFORE INSERT OR UPDATE ON tauxtaxe FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Niveaux 1 à 4 et leurs textes par site (jointures USING (no_niveauN) depuis critmod : la clé n'est que dans critmod et niveauN)
CREATE TABLE niveau1 (
	no_niveau1 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER niveau1_lastmodif BEFORE INSERT OR UPDATE ON niveau1 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_niveau1 (
	no_si_niveau1 bigserial PRIMARY KEY,
	no_niveau1 bigint,
	no_si_site bigint,
	libelle text,
	description text,
	generic_name text,
	code_couleur text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_niveau1_lastmodif BEFORE INSERT OR UPDATE ON si_niveau1 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE niveau2 (
	no_niveau2 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER niveau2_lastmodif BEFORE INSERT OR UPDATE ON niveau2 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_niveau2 (
	no_si_niveau2 bigserial PRIMARY KEY,
	no_niveau2 bigint,
	no_si_site bigint,
	libelle text,
	description text,
	generic_name text,
	code_couleur text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_niveau2_lastmodif BEFORE INSERT OR UPDATE ON si_niveau2 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE niveau3 (
	no_niveau3 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER niveau3_lastmodif BEFORE INSERT OR UPDATE ON niveau3 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_niveau3 (
	no_si_niveau3 bigserial PRIMARY KEY,
	no_niveau3 bigint,
	no_si_site bigint,
	libelle text,
	description text,
	generic_name text,
	code_couleur text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_niveau3_lastmodif BEFORE INSERT OR UPDATE ON si_niveau3 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE niveau4 (
	no_niveau4 bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER niveau4_lastmodif BEFORE INSERT OR UPDATE ON niveau4 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_niveau4 (
	no_si_niveau4 bigserial PRIMARY KEY,
	no_niveau4 bigint,
	no_si_site bigint,
	libelle text,
	description text,
	generic_name text,
	code_couleur text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_niveau4_lastmodif BEFORE INSERT OR UPDATE ON si_niveau4 FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Déclinaisons couleur des modèles (critmod) et leur publication par site
CREATE TABLE critmod (
	no_critmod bigserial PRIMARY KEY,
	no_modele bigint,
	no_collection bigint,
	no_saison bigint,
	no_sequencephoto bigint,
	no_niveau1 bigint,
	no_niveau2 bigint,
	no_niveau3 bigint,
	no_niveau4 bigint,
	libelle text,
	t_lastmaj timestamp DEFAULT now(),
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER critmod_lastmodif BEFORE INSERT OR UPDATE ON critmod FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_critmod (
	no_si_critmod bigserial PRIMARY KEY,
	no_critmod bigint,
	no_si_site bigint,
	published integer,
	libelle text,
	summary text,
	description text,
	date_first_publish date,
	new_until date,
	flags integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_critmod_lastmodif BEFORE INSERT OR UPDATE ON si_critmod FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Grilles de tailles et tailles
CREATE TABLE grille_taille (
	no_grille_taille bigserial PRIMARY KEY,
	libelle text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER grille_taille_lastmodif BEFORE INSERT OR UPDATE ON grille_taille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE libtaille (
	no_libtaille bigserial PRIMARY KEY,
	ordre integer,
	libelle text,
	no_grille_taille bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER libtaille_lastmodif BEFORE INSERT OR UPDATE ON libtaille FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Articles (une ligne par critmod, taille et magasin) et codes (type 0 = Polaris, 1 = EAN13)
CREATE TABLE article (
	no_article bigserial PRIMARY KEY,
	no_critmod bigint,
	no_libtaille bigint,
	no_magasin bigint,
	stock numeric,
	qrev numeric,
	pa numeric,
	pva numeric,
	t_dateinsert timestamp DEFAULT now(),
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER article_lastmodif BEFORE INSERT OR UPDATE ON article FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE code (
	no_code bigserial PRIMARY KEY,
	code text,
	type integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER code_lastmodif BEFORE INSERT OR UPDATE ON code FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE critcode (
	no_critcode bigserial PRIMARY KEY,
	no_critmod bigint,
	no_libtaille bigint,
	no_code bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER critcode_lastmodif BEFORE INSERT OR UPDATE ON critcode FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Soldes et promotions : entête, dates par magasin, prix par article
CREATE TABLE soldeentete (
	no_soldeentete bigserial PRIMARY KEY,
	libelle text,
	promotion integer,
	code text,
	internet boolean,
	ndemarque integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER soldeentete_lastmodif BEFORE INSERT OR UPDATE ON soldeentete FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE soldemagasin (
	no_soldemagasin bigserial PRIMARY KEY,
	no_soldeentete bigint,
	no_magasin bigint,
	date1 date,
	date2 date,
	date3 date,
	date4 date,
	date5 date,
	date6 date,
	date_fin date,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER soldemagasin_lastmodif BEFORE INSERT OR UPDATE ON soldemagasin FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE soldeprix (
	no_soldeprix bigserial PRIMARY KEY,
	no_article bigint,
	no_soldemagasin bigint,
	pvs1 numeric,
	pvs2 numeric,
	pvs3 numeric,
	pvs4 numeric,
	pvs5 numeric,
	pvs6 numeric,
	p1 numeric,
	p2 numeric,
	p3 numeric,
	p4 numeric,
	p5 numeric,
	p6 numeric,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER soldeprix_lastmodif BEFORE INSERT OR UPDATE ON soldeprix FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Clients, familles de clients, adresses (jj1/mm1/aa1, crit1..3 seulement dans membre, lues sans alias)
-- membre : tel1 portable, tel2 fixe, flag bit 1 lettre d'information, sexe ralrifen_Clients.Sexe ; adresses.type_adresse : RepCommon.TypeAdresses
CREATE TABLE membre (
	no_membre bigserial PRIMARY KEY,
	no_familleclient bigint,
	mail text,
	motdepasse text,
	ident text DEFAULT '',
	nom text,
	prenom text,
	tel1 text,
	jj1 integer,
	mm1 integer,
	aa1 integer,
	crit1 text,
	crit2 text,
	crit3 text,
	flag integer,
	tel2 text,
	sexe integer,
	memo text,
	chef integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER membre_lastmodif BEFORE INSERT OR UPDATE ON membre FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE familleclient (
	no_familleclient bigserial PRIMARY KEY,
	no_magasin bigint,
	no_adresses bigint,
	date_create timestamp,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER familleclient_lastmodif BEFORE INSERT OR UPDATE ON familleclient FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE adresses (
	no_adresses bigserial PRIMARY KEY,
	no_membre bigint,
	libelle text,
	raisonsociale text,
	adresse1 text,
	adresse2 text,
	adresse3 text,
	code_postal text,
	ville text,
	tel1 text,
	no_pays bigint,
	type_adresse integer,
	memo text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER adresses_lastmodif BEFORE INSERT OR UPDATE ON adresses FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Listes de diffusion des clients (no_clidiffusion : numéro de la liste, 32768 lettre d'information des sites PrestaShop)
CREATE TABLE clidiffusionlien (
	no_clidiffusionlien bigserial PRIMARY KEY,
	no_clidiffusion bigint,
	no_membre bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER clidiffusionlien_lastmodif BEFORE INSERT OR UPDATE ON clidiffusionlien FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE INDEX clidiffusionlien_membre ON clidiffusionlien (no_membre);

-- Cartes de fidélité : types (paramobject XML), magasins des types, cartes (point_flottant : points acquis non encore
-- transformés en bon), codes des cartes
CREATE TABLE typecarte (
	no_typecarte bigserial PRIMARY KEY,
	libelle text,
	paramobject text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER typecarte_lastmodif BEFORE INSERT OR UPDATE ON typecarte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE cartemagasin (
	no_cartemagasin bigserial PRIMARY KEY,
	no_typecarte bigint,
	no_magasin bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER cartemagasin_lastmodif BEFORE INSERT OR UPDATE ON cartemagasin FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE carte (
	no_carte bigserial PRIMARY KEY,
	no_membre bigint,
	no_typecarte bigint,
	date_emit date,
	date_validite date,
	date_passage date,
	total_passage numeric,
	total_article numeric,
	p_rem numeric,
	point_flottant integer NOT NULL DEFAULT 0,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER carte_lastmodif BEFORE INSERT OR UPDATE ON carte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE codecarte (
	no_codecarte bigserial PRIMARY KEY,
	no_carte bigint,
	no_code bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER codecarte_lastmodif BEFORE INSERT OR UPDATE ON codecarte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Bons d'achat et avoirs (type_bon ralrifen_Ventes.TypeBon ; flag bit 2 bon cadeau ; nb_impression : impressions du bon
-- sur ticket, NF525)
CREATE TABLE bon (
	no_bon bigserial PRIMARY KEY,
	no_code bigint,
	no_membre bigint,
	date_emis timestamp,
	montant numeric,
	pourcentage numeric,
	type_bon integer,
	libelle text,
	flag integer,
	date_validite date,
	no_monnaies bigint,
	n_retour integer,
	date_retour date,
	nb_impression integer NOT NULL DEFAULT 0,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER bon_lastmodif BEFORE INSERT OR UPDATE ON bon FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Cartes pré-payées (cpcarte : valeur chargée, valables de date_depart à date_validite, code barre no_code)
CREATE TABLE cpcarte (
	no_cpcarte bigserial PRIMARY KEY,
	no_code bigint,
	valeur numeric,
	date_depart date,
	date_validite date,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER cpcarte_lastmodif BEFORE INSERT OR UPDATE ON cpcarte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Services vendus en caisse (retouche, réparation…) : le titre et le texte de leur ticket de service
CREATE TABLE ticketservice (
	no_ticketservice bigserial PRIMARY KEY,
	titre text,
	text_ticket text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER ticketservice_lastmodif BEFORE INSERT OR UPDATE ON ticketservice FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Transporteurs des sites et grilles de frais de port ; webservice_params : XML de sydaZo.TransportIntegration.TransportIntegrationParams
CREATE TABLE si_transporteur (
	no_si_transporteur bigserial PRIMARY KEY,
	no_si_site bigint,
	nom text,
	description text,
	webservice_params text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_transporteur_lastmodif BEFORE INSERT OR UPDATE ON si_transporteur FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_grille_fports (
	no_si_grille_fports bigserial PRIMARY KEY,
	no_si_transporteur bigint,
	no_pays bigint,
	typepalier integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_grille_fports_lastmodif BEFORE INSERT OR UPDATE ON si_grille_fports FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_det_fports (
	no_si_det_fports bigserial PRIMARY KEY,
	no_si_grille_fports bigint,
	valeurpalier numeric,
	montantfrais numeric,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_det_fports_lastmodif BEFORE INSERT OR UPDATE ON si_det_fports FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Commandes clients des sites : entête, adresse de livraison, lignes, détails (no_article et qte_* seulement dans si_detcdecli, lus sans alias)
-- si_entcdecli : etat sydaZo.GestionCdes.Enums.EtatCdeClient, no_externe numéro chez le site, no_profil_affecte préparateur, no_carte carte de fidélité, no_resa réservation reprise
-- si_detcdecli : taxe1/taxe2 facteurs des taxes incluses/exclues (1.2 pour 20 %), statut_vte ralrifen_Ventes.StatutVte
CREATE TABLE si_entcdecli (
	no_si_entcdecli bigserial PRIMARY KEY,
	no_si_site bigint,
	no_magasin bigint,
	no_membre bigint,
	typecommande integer,
	etat integer,
	code_ent bigint,
	date_cde timestamp,
	date_cde_year integer,
	date_annulation date,
	remise_client numeric,
	frais_de_port numeric,
	no_si_entcde_adr_liv bigint,
	no_adresses bigint,
	no_si_transporteur bigint,
	texte text,
	no_externe bigint,
	internaute_ip text,
	no_profil bigint,
	no_profil_affecte bigint,
	no_carte bigint,
	no_resa bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_entcdecli_lastmodif BEFORE INSERT OR UPDATE ON si_entcdecli FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_entcde_adr_liv (
	no_si_entcde_adr_liv bigserial PRIMARY KEY,
	no_adresses bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_entcde_adr_liv_lastmodif BEFORE INSERT OR UPDATE ON si_entcde_adr_liv FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_ligcdecli (
	no_si_ligcdecli bigserial PRIMARY KEY,
	no_si_entcdecli bigint,
	no_critmod bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_ligcdecli_lastmodif BEFORE INSERT OR UPDATE ON si_ligcdecli FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_detcdecli (
	no_si_detcdecli bigserial PRIMARY KEY,
	no_si_ligcdecli bigint,
	no_article bigint,
	pvuttc numeric,
	pvuttc_normal numeric,
	taxe1 numeric,
	qte_cde numeric,
	qte_exp numeric,
	qte_annul numeric,
	taxe2 numeric,
	date_dispo date,
	statut_vte integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_detcdecli_lastmodif BEFORE INSERT OR UPDATE ON si_detcdecli FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Règlements des commandes et modes de règlement
CREATE TABLE reglement (
	no_reglement bigserial PRIMARY KEY,
	type_reg integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER reglement_lastmodif BEFORE INSERT OR UPDATE ON reglement FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_modreg (
	no_si_modreg bigserial PRIMARY KEY,
	no_si_entcdecli bigint,
	rg numeric,
	date_reg timestamp,
	no_reglement bigint,
	no_bon bigint,
	transacid text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_modreg_lastmodif BEFORE INSERT OR UPDATE ON si_modreg FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Colis des commandes et leur détail ; si_colis.poids en grammes (0 ou NULL : non pesé)
CREATE TABLE si_colis (
	no_si_colis bigserial PRIMARY KEY,
	no_si_entcdecli bigint,
	no_adresses bigint,
	id_colis text,
	date_envoi timestamp,
	date_recu timestamp,
	no_si_transporteur bigint,
	poids integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_colis_lastmodif BEFORE INSERT OR UPDATE ON si_colis FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_colisdet (
	no_si_colisdet bigserial PRIMARY KEY,
	no_si_colis bigint,
	no_si_detcdecli bigint,
	qte_liv numeric,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_colisdet_lastmodif BEFORE INSERT OR UPDATE ON si_colisdet FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Avis des clients, redirections d'URL et gammes de prix des sites
CREATE TABLE si_userrating (
	no_si_userrating bigserial PRIMARY KEY,
	no_si_site bigint,
	no_modele bigint,
	no_membre bigint,
	date_rating timestamp,
	rate integer,
	libelle text,
	avis text,
	published integer,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_userrating_lastmodif BEFORE INSERT OR UPDATE ON si_userrating FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Dernière visite de chaque client sur chaque site (SOAPRequestVisit)
CREATE TABLE si_visite (
	no_si_visite bigserial PRIMARY KEY,
	no_si_site bigint,
	no_membre bigint,
	date_visite timestamp,
	ip text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_visite_lastmodif BEFORE INSERT OR UPDATE ON si_visite FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_alias_redirection (
	no_si_alias_redirection bigserial PRIMARY KEY,
	no_si_site bigint,
	url_source text,
	url_destination text,
	date_redirection timestamp,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_alias_redirection_lastmodif BEFORE INSERT OR UPDATE ON si_alias_redirection FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE si_gamme_prix (
	no_si_gamme_prix bigserial PRIMARY KEY,
	no_si_site bigint,
	libelle text,
	prixmini numeric,
	prixmaxi numeric,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER si_gamme_prix_lastmodif BEFORE INSERT OR UPDATE ON si_gamme_prix FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Ventes : journée de vente d'une caisse d'un magasin (entvte), ventes ou débits (ligvte : tag marque la vente
-- importée d'un site, internet 1 vente internet, mode_ecole 1 vente de formation, post_email 1 ticket envoyé par e-mail
-- au client, nb_impression impressions du ticket (NF525)), lignes vendues (detvte : article trouvé par son code, ou
-- sous-famille d'une ligne divers ; taction ralrifen_GestionStock.QueVeuxTu.TAction ; taxe1 facteur de la taxe incluse,
-- 1.2 pour 20 % ; pvt total TTC de la ligne), règlements (modreg : mode reglement ou bon, rg montant, rg_devise montant
-- en devise et taux_devise son taux, 0 sans devise ; date_dif date d'encaissement d'un chèque différé)
CREATE TABLE entvte (
	no_entvte bigserial PRIMARY KEY,
	no_magasin bigint,
	code_caisse integer,
	date_vte date,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER entvte_lastmodif BEFORE INSERT OR UPDATE ON entvte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE UNIQUE INDEX entvte_journee ON entvte (no_magasin, code_caisse, date_vte) WHERE quarantaine = 0;

CREATE TABLE ligvte (
	no_ligvte bigserial PRIMARY KEY,
	no_entvte bigint,
	no_vendeur bigint,
	heure_vte timestamp,
	libelle text,
	tag text,
	internet integer NOT NULL DEFAULT 0,
	mode_ecole integer NOT NULL DEFAULT 0,
	no_membre bigint,
	no_carte bigint,
	post_email integer NOT NULL DEFAULT 0,
	nb_impression integer NOT NULL DEFAULT 0,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER ligvte_lastmodif BEFORE INSERT OR UPDATE ON ligvte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE INDEX ligvte_entvte ON ligvte (no_entvte);
CREATE INDEX ligvte_tag ON ligvte (tag);

CREATE TABLE detvte (
	no_detvte bigserial PRIMARY KEY,
	no_ligvte bigint,
	code text,
	no_article bigint,
	no_critmod bigint,
	no_libtaille bigint,
	no_sous_famille bigint,
	taction integer,
	qte integer,
	pvuttc numeric,
	pvt numeric,
	taxe1 numeric,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER detvte_lastmodif BEFORE INSERT OR UPDATE ON detvte FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE INDEX detvte_ligvte ON detvte (no_ligvte);

CREATE TABLE modreg (
	no_modreg bigserial PRIMARY KEY,
	no_ligvte bigint,
	no_reglement bigint,
	no_bon bigint,
	rg numeric,
	rg_devise numeric NOT NULL DEFAULT 0,
	taux_devise numeric NOT NULL DEFAULT 0,
	transacid text,
	date_dif date,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER modreg_lastmodif BEFORE INSERT OR UPDATE ON modreg FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE INDEX modreg_ligvte ON modreg (no_ligvte);

-- Factures (EditionsSpec.Cron.EditFactures) : le numéro de facture donné à une vente (ligvte), à sa date
CREATE TABLE facture (
	no_facture bigserial PRIMARY KEY,
	numero text,
	no_ligvte bigint,
	date_facture date NOT NULL,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER facture_lastmodif BEFORE INSERT OR UPDATE ON facture FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Bons de mouvements de stock (EditionsSpec.Cron.EditBon) : entête d'un bon, type_mouvement
-- ralrifen_GestionStock.Metier.Mouvement.MetierMvt.TypeRealMvt (commande, réception, transfert…), numéro, date, magasin
CREATE TABLE bon_mouvement (
	no_bon_mouvement bigserial PRIMARY KEY,
	numero text,
	type_mouvement integer NOT NULL,
	date_mouvement date NOT NULL,
	no_magasin bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER bon_mouvement_lastmodif BEFORE INSERT OR UPDATE ON bon_mouvement FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Ouvertures du tiroir-caisse (NF525) : une ligne par ouverture, avec le magasin et le profil du poste
CREATE TABLE ouverture_tiroir (
	no_ouverture_tiroir bigserial PRIMARY KEY,
	date_ouverture timestamp NOT NULL,
	no_magasin bigint,
	no_profil bigint,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER ouverture_tiroir_lastmodif BEFORE INSERT OR UPDATE ON ouverture_tiroir FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

-- Tables de correspondance entre numéros Polaris et numéros d'un système externe (norroZo.Utilitaire.MegaMappage) :
-- la table (nom, « PrestaShop-<site> »), ses catégories, et dans chaque catégorie au plus un numéro externe par numéro interne
CREATE TABLE mega_mappage_map (
	no_mega_mappage_map bigserial PRIMARY KEY,
	nom text NOT NULL UNIQUE,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER mega_mappage_map_lastmodif BEFORE INSERT OR UPDATE ON mega_mappage_map FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE mega_mappage_category (
	no_mega_mappage_category bigserial PRIMARY KEY,
	no_mega_mappage_map bigint NOT NULL,
	nom text NOT NULL,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp,
	UNIQUE (no_mega_mappage_map, nom)
);
CREATE TRIGGER mega_mappage_category_lastmodif BEFORE INSERT OR UPDATE ON mega_mappage_category FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

CREATE TABLE mega_mappage_item (
	no_mega_mappage_item bigserial PRIMARY KEY,
	no_mega_mappage_category bigint NOT NULL,
	no_interne bigint NOT NULL,
	no_externe text,
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp,
	UNIQUE (no_mega_mappage_category, no_interne)
);
CREATE TRIGGER mega_mappage_item_lastmodif BEFORE INSERT OR UPDATE ON mega_mappage_item FOR EACH ROW EXECUTE FUNCTION t_lastmodif();
CREATE INDEX mega_mappage_item_externe ON mega_mappage_item (no_mega_mappage_category, no_externe);
