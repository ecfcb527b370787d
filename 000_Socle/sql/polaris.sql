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
