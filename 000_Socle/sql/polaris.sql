-- Schéma de la base Polaris (PostgreSQL 15) : les tables et colonnes que lit ou écrit le code livré.
-- Chaque table métier a sa clé no_<table>, sa colonne quarantaine et t_lastmodif tenue à jour.
SET client_min_messages = warning;
