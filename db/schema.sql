-- Schema of the program's database (PostgreSQL): every table, view and function a job reads or writes.
-- Keys are bigint numbers allotted in steps of 16384; 16384 is a default row.

CREATE SEQUENCE IF NOT EXISTS polaris_no START WITH 32768 INCREMENT BY 16384;

-- ---------------------------------------------------------------------------------------------
-- Business-object framework (RepMetier / RepGestionBase), parameters and scheduled tasks (H4)
-- ---------------------------------------------------------------------------------------------

-- Tasks between stores (norteRo.Metier.MetierTask).
CREATE TABLE IF NOT EXISTS task (
  no_task bigint PRIMARY KEY,
  no_magasin bigint,
  no_profil bigint,
  no_mvtmagasin bigint,
  no_ligvte bigint,
  no_si_entcdecli bigint,
  no_barreent bigint,
  typeent integer NOT NULL DEFAULT 0,
  date_modif timestamp,
  libelle text,
  urllog text,
  traite boolean NOT NULL DEFAULT false,
  traite2 boolean NOT NULL DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Product seasons (norteRo.Metier.BaseSetup.MetierSaison).
CREATE TABLE IF NOT EXISTS saison (
  no_saison bigint PRIMARY KEY,
  libelle text,
  quarantaine boolean NOT NULL DEFAULT false,
  t_lastmodif timestamp DEFAULT now()
);

-- Sales targets per store and day / per salesperson and day (MetierObjectifMagasin/Vendeur).
CREATE TABLE IF NOT EXISTS objectif (
  no_objectif bigint PRIMARY KEY,
  no_magasin bigint,
  date_vte date,
  ca_prev numeric(15,4)
);
CREATE TABLE IF NOT EXISTS objectifs_vendeur (
  no_objectifs_vendeur bigint PRIMARY KEY,
  no_vendeur bigint,
  date_vte date,
  ca_prev numeric(15,4)
);

-- Parameter values per location: whole base, store, station (poste = station name).
-- Keys are the parameter names in lower case.
CREATE TABLE IF NOT EXISTS params_global (
  no_params_global bigint PRIMARY KEY,
  params_key text NOT NULL UNIQUE,
  params_value text
);
CREATE TABLE IF NOT EXISTS params_magasin (
  no_params_magasin bigint PRIMARY KEY,
  no_magasin bigint NOT NULL,
  params_key text NOT NULL,
  params_value text,
  quarantaine integer NOT NULL DEFAULT 0,
  UNIQUE (no_magasin, params_key)
);
CREATE TABLE IF NOT EXISTS params_poste (
  no_params_poste bigint PRIMARY KEY,
  poste text NOT NULL,
  params_key text NOT NULL,
  params_value text,
  UNIQUE (poste, params_key)
);

-- Scheduled tasks: one row per task label with its stored arguments and last result.
CREATE TABLE IF NOT EXISTS crontache (
  no_crontache bigint PRIMARY KEY,
  libelle text NOT NULL UNIQUE,
  args text NOT NULL DEFAULT '',
  no_profil bigint NOT NULL DEFAULT 16384,
  actif boolean NOT NULL DEFAULT true,
  derniere_execution timestamp,
  derniere_execution_ok timestamp,
  erreur boolean NOT NULL DEFAULT false,
  message text NOT NULL DEFAULT ''
);

-- Reference dates kept by scheduled tasks (CronTache.GetDateRef / InserDateRef).
CREATE TABLE IF NOT EXISTS crondateref (
  no_crondateref bigint PRIMARY KEY,
  nom text NOT NULL UNIQUE,
  date_ref timestamp NOT NULL
);
