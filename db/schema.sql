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

-- ---------------------------------------------------------------------------------------------
-- Start of the program (001): users, profiles and their rights (H2)
-- A profile groups users of one store; its rights are held by name (the CSTRights names).
CREATE TABLE IF NOT EXISTS profil (
    no_profil   bigint PRIMARY KEY,
    nom         text NOT NULL DEFAULT '',
    no_magasin  bigint NOT NULL DEFAULT 16384,
    no_rev_user bigint NOT NULL DEFAULT 16384
);
CREATE TABLE IF NOT EXISTS profil_droit (
    no_profil bigint NOT NULL REFERENCES profil(no_profil) ON DELETE CASCADE,
    droit     text NOT NULL,
    PRIMARY KEY (no_profil, droit)
);
CREATE TABLE IF NOT EXISTS utilisateur (
    no_utilisateur bigint PRIMARY KEY,
    login          text NOT NULL UNIQUE,
    nom            text NOT NULL DEFAULT '',
    no_profil      bigint NOT NULL REFERENCES profil(no_profil),
    actif          boolean NOT NULL DEFAULT true
);
-- Default rows: the administrator profile (every right) and its user "admin".
INSERT INTO profil (no_profil, nom) VALUES (16384, 'Administrateur') ON CONFLICT DO NOTHING;
INSERT INTO profil_droit (no_profil, droit)
SELECT 16384, d FROM unnest(ARRAY['ADMIN','Access_To_Desktop','AuthorisationProcess','CALCUL','CODE_BARRE_INVENTAIRE',
  'ChgAnniversaireCli','ChgAnniversaireCliReadOnly','CliCompteDepart','Compta','FUSION_CLIENTS','GEOLOCALISATION',
  'GESTION_DEFECTUEUX','Gestion','Gestion_Des_Journees_De_Vente_Edition','INTERVENTION','IOLICENCE1','Import_Export',
  'ListCarte','MAJIMPBASE','Menu_Excel_SaisieMasse','Menu_Excel_SaisieMasse_AM','Menu_MagasinEncaissement',
  'Menu_MagasinEncaissementAttente','OptionDuplicata','OptionDuplicataCli','PREPARATION_INVENTAIRE','RightGestnUtili',
  'SMS_AUTO','Saisie_De_Vente_Carte','UpdatePatch','VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE',
  'VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE_CHANGER_VENDEUR_POUR_ECRIRE','VRF_MagasinEncaissement',
  'VRF_MagasinEncaissementAttente','Visu_Tous_Points_de_vente','Visu_Toutes_Les_Cabines','WebAppShowroomCCV1',
  'WebAppShowroomCCV2','tracetpe']) AS d ON CONFLICT DO NOTHING;
INSERT INTO utilisateur (no_utilisateur, login, nom, no_profil) VALUES (16384, 'admin', 'Administrateur', 16384) ON CONFLICT DO NOTHING;

-- Planned update of the program (About window / UpdateWindow): one row, 16384.
-- date_wanted NULL with version_wanted set: that version is ignored; 0001-01-01: the update is running.
CREATE TABLE IF NOT EXISTS param_maj_polaris (
    no_param_maj   bigint PRIMARY KEY,
    version_wanted text NOT NULL DEFAULT '',
    date_wanted    timestamp
);

-- 008_Filters: the tables the built-in filter categories read (Categories/*.xml), the 19 tables
-- of the forced session filters (FilterComponent._CreateDataFilters) and the classification
-- functions of the RFS categories. Tables other parts also use get their columns with
-- ADD COLUMN IF NOT EXISTS, so that every part's columns are there whatever the order.
-- ---------------------------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS pays (no_pays bigint PRIMARY KEY);
ALTER TABLE pays ADD COLUMN IF NOT EXISTS code text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS monnaie (no_monnaie bigint PRIMARY KEY);
ALTER TABLE monnaie ADD COLUMN IF NOT EXISTS code text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS societe (no_societe bigint PRIMARY KEY);
ALTER TABLE societe ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS no_monnaie bigint, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS magasin (no_magasin bigint PRIMARY KEY);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_magasin integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS ville text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_societe bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE OR REPLACE VIEW _view_magasinc AS SELECT no_magasin AS no_magasinc, code_magasin, nom, ville, no_societe, quarantaine FROM magasin;
CREATE OR REPLACE VIEW _view_magasind AS SELECT no_magasin AS no_magasind, code_magasin, nom, ville, no_societe, quarantaine FROM magasin;
CREATE OR REPLACE VIEW _view_magasinf7 AS SELECT no_magasin AS no_magasinf7, code_magasin, nom, ville, no_societe, quarantaine FROM magasin;
CREATE TABLE IF NOT EXISTS vendeur (no_vendeur bigint PRIMARY KEY);
ALTER TABLE vendeur ADD COLUMN IF NOT EXISTS code_vendeur integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS prenom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient bigint PRIMARY KEY);
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS typecarte (no_typecarte bigint PRIMARY KEY);
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS membre (no_membre bigint PRIMARY KEY);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS prenom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_familleclient bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS fournisseur (no_fournisseur bigint PRIMARY KEY);
ALTER TABLE fournisseur ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS marque (no_marque bigint PRIMARY KEY);
ALTER TABLE marque ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS categorie1 (no_categorie1 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS categorie2 (no_categorie2 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS categorie3 (no_categorie3 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS categorie4 (no_categorie4 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS classification (no_classification bigint PRIMARY KEY);
ALTER TABLE classification ADD COLUMN IF NOT EXISTS t_niveau integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t_coderef text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_classificationlien bigint,
  ADD COLUMN IF NOT EXISTS terminal boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS sous_famille (no_sous_famille bigint PRIMARY KEY);
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_classification bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS modele (no_modele bigint PRIMARY KEY);
ALTER TABLE modele ADD COLUMN IF NOT EXISTS code text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_sous_famille bigint,
  ADD COLUMN IF NOT EXISTS no_classification bigint, ADD COLUMN IF NOT EXISTS no_categorie1 bigint, ADD COLUMN IF NOT EXISTS no_categorie2 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie3 bigint, ADD COLUMN IF NOT EXISTS no_categorie4 bigint,
  ADD COLUMN IF NOT EXISTS propriete1 text, ADD COLUMN IF NOT EXISTS propriete2 text, ADD COLUMN IF NOT EXISTS propriete3 text,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS critmod (no_critmod bigint PRIMARY KEY);
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_modele bigint, ADD COLUMN IF NOT EXISTS pva numeric(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvb numeric(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS pvc numeric(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvd numeric(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS pve numeric(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvf numeric(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS propriete1 text, ADD COLUMN IF NOT EXISTS propriete2 text, ADD COLUMN IF NOT EXISTS propriete3 text,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS tmpmodele (no_tmpmodele bigint PRIMARY KEY);
ALTER TABLE tmpmodele ADD COLUMN IF NOT EXISTS modele jsonb NOT NULL DEFAULT '{}', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS entvte (no_entvte bigint PRIMARY KEY);
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS caisse integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS no_vendeur bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_typecarte bigint, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS mvtent (no_mvtent bigint PRIMARY KEY);
ALTER TABLE mvtent ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_fournisseur bigint,
  ADD COLUMN IF NOT EXISTS date_ent timestamp, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS mvtmagasin (no_mvtmagasin bigint PRIMARY KEY);
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_magasinlien bigint,
  ADD COLUMN IF NOT EXISTS no_mvtent bigint, ADD COLUMN IF NOT EXISTS typeent text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS datevaleur timestamp, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ligtra (no_ligtra bigint PRIMARY KEY);
ALTER TABLE ligtra ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_magasinlien bigint,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS qte integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS task (no_task bigint PRIMARY KEY);
ALTER TABLE task ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_vendeur bigint,
  ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;

-- Label of a classification node as lists show it: "<code> - <label>" (the label alone when the
-- code is empty).
CREATE OR REPLACE FUNCTION classLibelle(coderef text, libelle text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN COALESCE(coderef, '') = '' THEN COALESCE(libelle, '') ELSE coderef || ' - ' || COALESCE(libelle, '') END
$$;
-- a, sep, b joined; the separator only when both sides are present.
CREATE OR REPLACE FUNCTION ADDSTR(a text, sep text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN COALESCE(a, '') = '' THEN COALESCE(b, '') WHEN COALESCE(b, '') = '' THEN a ELSE a || sep || b END
$$;
-- Every classification number under the given nodes (the nodes themselves included), so that a
-- filter on a rayon also keeps the articles classified in its families and sub-families.
CREATE OR REPLACE FUNCTION getsnoclassificationsfull(nos bigint[]) RETURNS bigint[] LANGUAGE sql STABLE AS $$
  WITH RECURSIVE arbre(no) AS (
    SELECT unnest(nos)
    UNION
    SELECT c.no_classification FROM classification AS c JOIN arbre AS a ON c.no_classificationlien = a.no
  )
  SELECT COALESCE(array_agg(no), ARRAY[]::bigint[]) FROM arbre
$$;
-- 013_RepGestionSQL ------------------------------------------------------------------------
-- Version of each table/file of the base (SqlConnectionsPool.ForceRemiseAJour upserts on nomtable).
CREATE TABLE IF NOT EXISTS tableversion (
    nomtable varchar(128) PRIMARY KEY,
    version numeric(18,4) NOT NULL DEFAULT 0
);

-- Ordered photos of a photo sequence (AutoSql macros @photos(...) / @photo(...)).
CREATE TABLE IF NOT EXISTS listesequencephoto (
    no_sequencephoto bigint NOT NULL,
    no_photo bigint NOT NULL,
    index integer NOT NULL DEFAULT 0,
    PRIMARY KEY (no_sequencephoto, no_photo)
);

-- array_accum(x): the values of the group gathered in an array (the code's aggregate).
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (
    SFUNC = array_append,
    STYPE = anycompatiblearray,
    INITCOND = '{}'
);
