-- Schéma de la base Polaris (PostgreSQL 15) : les tables et colonnes que lit ou écrit le code livré.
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
	quarantaine integer NOT NULL DEFAULT 0,
	t_lastmodif timestamp
);
CREATE TRIGGER profil_lastmodif BEFORE INSERT OR UPDATE ON profil FOR EACH ROW EXECUTE FUNCTION t_lastmodif();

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
