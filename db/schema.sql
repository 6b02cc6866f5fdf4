-- Schema of the program's database (PostgreSQL): every table, view and function a job reads or writes.
-- Keys are bigint numbers allotted in steps of 16384; 16384 is a default row.

CREATE SEQUENCE IF NOT EXISTS polaris_no START WITH 32768 INCREMENT BY 16384;

-- ---------------------------------------------------------------------------------------------
-- Business-object framework (RepMetier / RepGestionBase), parameters and scheduled tasks
-- ---------------------------------------------------------------------------------------------

-- Tasks between stores (norteRo.Metier.MetierTask).
CREATE TABLE IF NOT EXISTS task (no_task bigint PRIMARY KEY);
ALTER TABLE task ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_profil bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint, ADD COLUMN IF NOT EXISTS no_ligvte bigint,
  ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint, ADD COLUMN IF NOT EXISTS no_barreent bigint,
  ADD COLUMN IF NOT EXISTS typeent integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS date_modif timestamp,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS urllog text,
  ADD COLUMN IF NOT EXISTS traite boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS traite2 boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Product seasons (norteRo.Metier.BaseSetup.MetierSaison).
CREATE TABLE IF NOT EXISTS saison (no_saison bigint PRIMARY KEY);
ALTER TABLE saison ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Sales targets per store and day / per salesperson and day (MetierObjectifMagasin/Vendeur).
CREATE TABLE IF NOT EXISTS objectif (no_objectif bigint PRIMARY KEY);
ALTER TABLE objectif ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS date_vte date,
  ADD COLUMN IF NOT EXISTS ca_prev numeric(15,4);
CREATE TABLE IF NOT EXISTS objectifs_vendeur (no_objectifs_vendeur bigint PRIMARY KEY);
ALTER TABLE objectifs_vendeur ADD COLUMN IF NOT EXISTS no_vendeur bigint,
  ADD COLUMN IF NOT EXISTS date_vte date, ADD COLUMN IF NOT EXISTS ca_prev numeric(15,4);

-- Parameter values per location: whole base, store, station (poste = station name).
-- Keys are the parameter names in lower case.
CREATE TABLE IF NOT EXISTS params_global (no_params_global bigint PRIMARY KEY);
ALTER TABLE params_global ADD COLUMN IF NOT EXISTS params_key text NOT NULL UNIQUE,
  ADD COLUMN IF NOT EXISTS params_value text;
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
CREATE TABLE IF NOT EXISTS crontache (no_crontache bigint PRIMARY KEY);
ALTER TABLE crontache ADD COLUMN IF NOT EXISTS libelle text NOT NULL UNIQUE,
  ADD COLUMN IF NOT EXISTS args text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_profil bigint NOT NULL DEFAULT 16384,
  ADD COLUMN IF NOT EXISTS actif boolean NOT NULL DEFAULT true,
  ADD COLUMN IF NOT EXISTS derniere_execution timestamp,
  ADD COLUMN IF NOT EXISTS derniere_execution_ok timestamp,
  ADD COLUMN IF NOT EXISTS erreur boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS message text NOT NULL DEFAULT '';
-- Schedule of a task (tasks screen): the daemon runs an active task when prochaine_execution (NULL:
-- at once) is reached, then moves it on by periodicite hours (0: at every tick).
ALTER TABLE crontache ADD COLUMN IF NOT EXISTS periodicite integer NOT NULL DEFAULT 24,
  ADD COLUMN IF NOT EXISTS prochaine_execution timestamp;

-- Reference dates kept by scheduled tasks (CronTache.GetDateRef / InserDateRef).
CREATE TABLE IF NOT EXISTS crondateref (no_crondateref bigint PRIMARY KEY);
ALTER TABLE crondateref ADD COLUMN IF NOT EXISTS nom text NOT NULL UNIQUE,
  ADD COLUMN IF NOT EXISTS date_ref timestamp NOT NULL;

-- ---------------------------------------------------------------------------------------------
-- Start of the program (001): users, profiles and their rights
-- A profile groups users of one store; its rights are held by name (the CSTRights names).
CREATE TABLE IF NOT EXISTS profil (no_profil bigint PRIMARY KEY);
ALTER TABLE profil ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_magasin bigint NOT NULL DEFAULT 16384,
  ADD COLUMN IF NOT EXISTS no_rev_user bigint NOT NULL DEFAULT 16384;
CREATE TABLE IF NOT EXISTS profil_droit (
    no_profil bigint NOT NULL REFERENCES profil(no_profil) ON DELETE CASCADE,
    droit     text NOT NULL,
    PRIMARY KEY (no_profil, droit)
);
CREATE TABLE IF NOT EXISTS utilisateur (no_utilisateur bigint PRIMARY KEY);
ALTER TABLE utilisateur ADD COLUMN IF NOT EXISTS login text NOT NULL UNIQUE,
  ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_profil bigint NOT NULL REFERENCES profil(no_profil),
  ADD COLUMN IF NOT EXISTS actif boolean NOT NULL DEFAULT true;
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
CREATE TABLE IF NOT EXISTS param_maj_polaris (no_param_maj bigint PRIMARY KEY);
ALTER TABLE param_maj_polaris ADD COLUMN IF NOT EXISTS version_wanted text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS date_wanted timestamp;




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
CREATE OR REPLACE VIEW _view_magasinf7 AS SELECT no_magasin AS no_magasinf7, code_magasin, nom, ville, no_societe, quarantaine FROM magasin;
CREATE TABLE IF NOT EXISTS vendeur (no_vendeur bigint PRIMARY KEY);
ALTER TABLE vendeur ADD COLUMN IF NOT EXISTS code_vendeur integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS prenom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient bigint PRIMARY KEY);
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS typecarte (no_typecarte bigint PRIMARY KEY);
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
INSERT INTO typecarte (no_typecarte, libelle) VALUES (16384, 'Carte de fidélité') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS membre (no_membre bigint PRIMARY KEY);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS prenom text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_familleclient bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS fournisseur (no_fournisseur bigint PRIMARY KEY);
ALTER TABLE fournisseur ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS marque (no_marque bigint PRIMARY KEY);
ALTER TABLE marque ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS categorie1 (no_categorie1 bigint PRIMARY KEY);
ALTER TABLE categorie1 ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS categorie2 (no_categorie2 bigint PRIMARY KEY);
ALTER TABLE categorie2 ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS categorie3 (no_categorie3 bigint PRIMARY KEY);
ALTER TABLE categorie3 ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS categorie4 (no_categorie4 bigint PRIMARY KEY);
ALTER TABLE categorie4 ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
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
  ADD COLUMN IF NOT EXISTS no_mvtent bigint, ADD COLUMN IF NOT EXISTS typeent integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS datevaleur timestamp, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ligtra (no_ligtra bigint PRIMARY KEY);
ALTER TABLE ligtra ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_magasinlien bigint,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS qte integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
ALTER TABLE task ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_vendeur bigint,
  ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;

-- Label of a classification node as lists show it: "<code> - <label>" (the label alone when the
-- code is empty).
CREATE OR REPLACE FUNCTION classLibelle(coderef text, libelle text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN COALESCE(coderef, '') = '' THEN COALESCE(libelle, '') ELSE coderef || ' - ' || COALESCE(libelle, '') END
$$;
-- a, sep, b joined; the separator only when both sides are present.
CREATE OR REPLACE FUNCTION ADDSTR(a text, sep text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN a IS NULL AND b IS NULL THEN NULL WHEN COALESCE(a, '') = '' THEN COALESCE(b, '') WHEN COALESCE(b, '') = '' THEN a ELSE a || sep || b END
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
CREATE TABLE IF NOT EXISTS tableversion (nomtable varchar(128) PRIMARY KEY);
ALTER TABLE tableversion ADD COLUMN IF NOT EXISTS version numeric(18,4) NOT NULL DEFAULT 0;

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

-- 006_norteRo
-- Tables, views and functions read and written by part 006_norteRo (jobs N1-N38); 16384 is each table's default row.
SET client_min_messages = warning;

-- Countries, postcodes, currencies and taxes
CREATE TABLE IF NOT EXISTS pays (no_pays bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE pays ADD COLUMN IF NOT EXISTS codeiso text, ADD COLUMN IF NOT EXISTS indicatif text,
  ADD COLUMN IF NOT EXISTS pays text, ADD COLUMN IF NOT EXISTS province text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS ue boolean DEFAULT false;
CREATE TABLE IF NOT EXISTS code_postal (no_code_postal bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE code_postal ADD COLUMN IF NOT EXISTS code_poste text,
  ADD COLUMN IF NOT EXISTS lat double precision DEFAULT 0,
  ADD COLUMN IF NOT EXISTS lng double precision DEFAULT 0, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS ville text;
CREATE TABLE IF NOT EXISTS monnaies (no_monnaies bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS code_int text, ADD COLUMN IF NOT EXISTS code_int_a text,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS parite numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS symbole text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS groupe_taxe (no_groupe_taxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE groupe_taxe ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS taxe (no_taxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE taxe ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint,
  ADD COLUMN IF NOT EXISTS no_pays bigint, ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tauxtaxe (no_tauxtaxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tauxtaxe ADD COLUMN IF NOT EXISTS date_debut timestamp,
  ADD COLUMN IF NOT EXISTS date_fin timestamp, ADD COLUMN IF NOT EXISTS no_taxe bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS taux numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS adresses (no_adresses bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE adresses ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS mail text,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS raisonsociale text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS typeadresse integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ville text;

-- Companies, stores, users and salespeople
CREATE TABLE IF NOT EXISTS societe (no_societe bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE societe ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS capitalsocial numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS code_naf text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS codefsoc text, ADD COLUMN IF NOT EXISTS date_exercice timestamp,
  ADD COLUMN IF NOT EXISTS fact_lib text, ADD COLUMN IF NOT EXISTS fax text,
  ADD COLUMN IF NOT EXISTS formejuridique text, ADD COLUMN IF NOT EXISTS mail1 text,
  ADD COLUMN IF NOT EXISTS no_monnaies bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS no_rev_entite bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS ordrecheque text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS rcs text,
  ADD COLUMN IF NOT EXISTS rm text, ADD COLUMN IF NOT EXISTS siret text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS tva_intra text,
  ADD COLUMN IF NOT EXISTS ville text, ADD COLUMN IF NOT EXISTS villedugreffe text,
  ADD COLUMN IF NOT EXISTS web1 text;
CREATE TABLE IF NOT EXISTS rev_entite (no_rev_entite bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE rev_entite ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS code_naf text,
  ADD COLUMN IF NOT EXISTS code_postal text, ADD COLUMN IF NOT EXISTS code_poste text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS mail1 text,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS no_societe bigint, ADD COLUMN IF NOT EXISTS nom text,
  ADD COLUMN IF NOT EXISTS pays text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS raisonsociale text, ADD COLUMN IF NOT EXISTS rcs text,
  ADD COLUMN IF NOT EXISTS siret text, ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tel1 text, ADD COLUMN IF NOT EXISTS tva_intra text,
  ADD COLUMN IF NOT EXISTS ville text, ADD COLUMN IF NOT EXISTS web1 text;
CREATE TABLE IF NOT EXISTS magasin (no_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS attrs integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS code_depot bigint, ADD COLUMN IF NOT EXISTS code_magasin smallint DEFAULT 0,
  ADD COLUMN IF NOT EXISTS code_postal text, ADD COLUMN IF NOT EXISTS codefederal text,
  ADD COLUMN IF NOT EXISTS codeprovinciale text, ADD COLUMN IF NOT EXISTS dimanche_hd text,
  ADD COLUMN IF NOT EXISTS dimanche_hf text, ADD COLUMN IF NOT EXISTS enpvht boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS exterieur boolean DEFAULT false, ADD COLUMN IF NOT EXISTS fact_lib text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS iscanada boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS jeudi_hd text, ADD COLUMN IF NOT EXISTS jeudi_hf text,
  ADD COLUMN IF NOT EXISTS jourouverture integer DEFAULT 0, ADD COLUMN IF NOT EXISTS latitude text,
  ADD COLUMN IF NOT EXISTS longitude text, ADD COLUMN IF NOT EXISTS lundi_hd text,
  ADD COLUMN IF NOT EXISTS lundi_hf text, ADD COLUMN IF NOT EXISTS mail1 text,
  ADD COLUMN IF NOT EXISTS mardi_hd text, ADD COLUMN IF NOT EXISTS mardi_hf text,
  ADD COLUMN IF NOT EXISTS mercredi_hd text, ADD COLUMN IF NOT EXISTS mercredi_hf text,
  ADD COLUMN IF NOT EXISTS no_double_monnaie bigint, ADD COLUMN IF NOT EXISTS no_monnaies bigint,
  ADD COLUMN IF NOT EXISTS no_pays bigint, ADD COLUMN IF NOT EXISTS no_rev_entite bigint,
  ADD COLUMN IF NOT EXISTS no_societe bigint, ADD COLUMN IF NOT EXISTS nom text,
  ADD COLUMN IF NOT EXISTS ordermagasin smallint DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS samedi_hd text,
  ADD COLUMN IF NOT EXISTS samedi_hf text, ADD COLUMN IF NOT EXISTS siret text,
  ADD COLUMN IF NOT EXISTS situationgeo integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_lastmaj timestamp,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS t_nomsociete text,
  ADD COLUMN IF NOT EXISTS t_symbole text, ADD COLUMN IF NOT EXISTS taille integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tel1 text, ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS tel3 text,
  ADD COLUMN IF NOT EXISTS vendredi_hd text, ADD COLUMN IF NOT EXISTS vendredi_hf text,
  ADD COLUMN IF NOT EXISTS ville text, ADD COLUMN IF NOT EXISTS web1 text;
CREATE TABLE IF NOT EXISTS magasinphoto (no_magasinphoto bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE magasinphoto ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_magasin (no_si_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_magasin ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS profil (no_profil bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE profil ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_rev_user bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS vendeur (no_vendeur bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE vendeur ADD COLUMN IF NOT EXISTS code_vendeur integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_code bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS prenom text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS params_magasin (no_params_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE params_magasin ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS params_key text, ADD COLUMN IF NOT EXISTS params_value text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
ALTER TABLE profil ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Suppliers, brands and referencing
CREATE TABLE IF NOT EXISTS fournisseur (no_fournisseur bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE fournisseur ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS affiliation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS bon_cde_def_uid text, ADD COLUMN IF NOT EXISTS code_client text,
  ADD COLUMN IF NOT EXISTS code_compta text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS fax text,
  ADD COLUMN IF NOT EXISTS franco numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS gdefecteux integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS gdefectueux integer DEFAULT 0, ADD COLUMN IF NOT EXISTS gln text,
  ADD COLUMN IF NOT EXISTS mail_sc text, ADD COLUMN IF NOT EXISTS mail_sl text,
  ADD COLUMN IF NOT EXISTS mail_su text, ADD COLUMN IF NOT EXISTS mult numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS paiment_lib text,
  ADD COLUMN IF NOT EXISTS pazero boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS siret text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS ville text;
CREATE TABLE IF NOT EXISTS contactfournisseur (no_contactfournisseur bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE contactfournisseur ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS mail1 text, ADD COLUMN IF NOT EXISTS mail2 text,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS prenom text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS tel3 text, ADD COLUMN IF NOT EXISTS ville text;
CREATE TABLE IF NOT EXISTS marque (no_marque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE marque ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS mail_sc text,
  ADD COLUMN IF NOT EXISTS mail_sl text, ADD COLUMN IF NOT EXISTS mail_su text,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS ville text;
CREATE TABLE IF NOT EXISTS contactmarque (no_contactmarque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE contactmarque ADD COLUMN IF NOT EXISTS adresse1 text, ADD COLUMN IF NOT EXISTS adresse2 text,
  ADD COLUMN IF NOT EXISTS adresse3 text, ADD COLUMN IF NOT EXISTS code_postal text,
  ADD COLUMN IF NOT EXISTS fax text, ADD COLUMN IF NOT EXISTS mail1 text, ADD COLUMN IF NOT EXISTS mail2 text,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS prenom text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text, ADD COLUMN IF NOT EXISTS tel3 text, ADD COLUMN IF NOT EXISTS ville text;
CREATE TABLE IF NOT EXISTS lienfourmarque (no_lienfourmarque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lienfourmarque ADD COLUMN IF NOT EXISTS no_fournisseur bigint,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_marque (no_si_marque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_marque ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS param_referencier (no_param_referencier bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE param_referencier ADD COLUMN IF NOT EXISTS donneexml text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_mappage_referencier bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS ref_mapping (no_ref_mapping bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_mapping ADD COLUMN IF NOT EXISTS code_mapping text,
  ADD COLUMN IF NOT EXISTS no_param_referencier bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS typemapping integer DEFAULT 0;

-- Product structure
CREATE TABLE IF NOT EXISTS collection (no_collection bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE collection ADD COLUMN IF NOT EXISTS analysedatedebut timestamp,
  ADD COLUMN IF NOT EXISTS analysedatefin timestamp, ADD COLUMN IF NOT EXISTS date_debut timestamp,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS saison (no_saison bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE saison ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS niveau1 (no_niveau1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE niveau1 ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS niveau2 (no_niveau2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE niveau2 ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS niveau3 (no_niveau3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE niveau3 ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS niveau4 (no_niveau4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE niveau4 ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS si_niveau1 (no_si_niveau1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_niveau1 ADD COLUMN IF NOT EXISTS code_couleur text, ADD COLUMN IF NOT EXISTS description text,
  ADD COLUMN IF NOT EXISTS generic_name text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_niveau1 bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_niveau2 (no_si_niveau2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_niveau2 ADD COLUMN IF NOT EXISTS code_couleur text, ADD COLUMN IF NOT EXISTS description text,
  ADD COLUMN IF NOT EXISTS generic_name text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_niveau2 bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_niveau3 (no_si_niveau3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_niveau3 ADD COLUMN IF NOT EXISTS code_couleur text, ADD COLUMN IF NOT EXISTS description text,
  ADD COLUMN IF NOT EXISTS generic_name text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_niveau3 bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_niveau4 (no_si_niveau4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_niveau4 ADD COLUMN IF NOT EXISTS code_couleur text, ADD COLUMN IF NOT EXISTS description text,
  ADD COLUMN IF NOT EXISTS generic_name text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_niveau4 bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS categorie1 (no_categorie1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE categorie1 ADD COLUMN IF NOT EXISTS annee integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_etiquette bigint, ADD COLUMN IF NOT EXISTS no_gamme_prix bigint,
  ADD COLUMN IF NOT EXISTS no_gramme_prix bigint, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS categorie2 (no_categorie2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE categorie2 ADD COLUMN IF NOT EXISTS annee integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_etiquette bigint, ADD COLUMN IF NOT EXISTS no_gamme_prix bigint,
  ADD COLUMN IF NOT EXISTS no_gramme_prix bigint, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS categorie3 (no_categorie3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE categorie3 ADD COLUMN IF NOT EXISTS annee integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_etiquette bigint, ADD COLUMN IF NOT EXISTS no_gamme_prix bigint,
  ADD COLUMN IF NOT EXISTS no_gramme_prix bigint, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS categorie4 (no_categorie4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE categorie4 ADD COLUMN IF NOT EXISTS annee integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_etiquette bigint, ADD COLUMN IF NOT EXISTS no_gamme_prix bigint,
  ADD COLUMN IF NOT EXISTS no_gramme_prix bigint, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_categorie1 (no_si_categorie1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_categorie1 ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_categorie1 bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_categorie2 (no_si_categorie2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_categorie2 ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_categorie2 bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_categorie3 (no_si_categorie3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_categorie3 ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_categorie3 bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_categorie4 (no_si_categorie4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_categorie4 ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_categorie4 bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS classification (no_classification bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE classification ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS hscode text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS libellecourt text,
  ADD COLUMN IF NOT EXISTS no_classificationlien bigint, ADD COLUMN IF NOT EXISTS no_etiquette bigint,
  ADD COLUMN IF NOT EXISTS no_grille_taille bigint, ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint,
  ADD COLUMN IF NOT EXISTS no_saison bigint, ADD COLUMN IF NOT EXISTS options text,
  ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t_coderef text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_niveau integer DEFAULT 0, ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS terminal boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS use integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS si_classification (no_si_classification bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_classification ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_classification bigint, ADD COLUMN IF NOT EXISTS no_sequencephoto bigint,
  ADD COLUMN IF NOT EXISTS no_si_site bigint, ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS smart_url text,
  ADD COLUMN IF NOT EXISTS summary text, ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS sous_famille (no_sous_famille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS code_rfs text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS groupetheme (no_groupetheme bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE groupetheme ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS theme (no_theme bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE theme ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_groupetheme bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_theme (no_si_theme bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_theme ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_sequencephoto bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS no_theme bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS thememodele (no_thememodele bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE thememodele ADD COLUMN IF NOT EXISTS no_modele bigint, ADD COLUMN IF NOT EXISTS no_theme bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS etiquette (no_etiquette bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE etiquette ADD COLUMN IF NOT EXISTS debut_edition double precision DEFAULT 0,
  ADD COLUMN IF NOT EXISTS decalage double precision DEFAULT 0, ADD COLUMN IF NOT EXISTS defaultpaper text,
  ADD COLUMN IF NOT EXISTS defaultprinter text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reduction double precision DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS typeetiquette integer DEFAULT 0, ADD COLUMN IF NOT EXISTS xml_def text;
CREATE TABLE IF NOT EXISTS sequencephoto (no_sequencephoto bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE sequencephoto ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Size, quantity and pack grids
CREATE TABLE IF NOT EXISTS grille_taille (no_grille_taille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE grille_taille ADD COLUMN IF NOT EXISTS groupeclassification text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS use integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS libtaille (no_libtaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE libtaille ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS ref_taille (no_ref_taille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_taille ADD COLUMN IF NOT EXISTS code_grille text, ADD COLUMN IF NOT EXISTS code_taille text,
  ADD COLUMN IF NOT EXISTS libtaille text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS grille_qte (no_grille_qte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE grille_qte ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS liste_grille_qte (no_liste_grille_qte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE liste_grille_qte ADD COLUMN IF NOT EXISTS no_grille_qte bigint,
  ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS colisgrille (no_colisgrille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE colisgrille ADD COLUMN IF NOT EXISTS colors text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_grille_taille bigint, ADD COLUMN IF NOT EXISTS no_marque bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS colistaille (no_colistaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE colistaille ADD COLUMN IF NOT EXISTS codetaille text, ADD COLUMN IF NOT EXISTS libtaille text,
  ADD COLUMN IF NOT EXISTS no_colisgrille bigint, ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS piece integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Models, colours, articles and barcodes
CREATE TABLE IF NOT EXISTS modele (no_modele bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE modele ADD COLUMN IF NOT EXISTS code_modele text, ADD COLUMN IF NOT EXISTS codedouane text,
  ADD COLUMN IF NOT EXISTS coderef integer DEFAULT 0, ADD COLUMN IF NOT EXISTS decalage integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS encombrement numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS garantiedure text, ADD COLUMN IF NOT EXISTS garantielegale text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_categorie1 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie2 bigint, ADD COLUMN IF NOT EXISTS no_categorie3 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie4 bigint, ADD COLUMN IF NOT EXISTS no_classification bigint,
  ADD COLUMN IF NOT EXISTS no_etiquette bigint, ADD COLUMN IF NOT EXISTS no_grille_taille bigint,
  ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint, ADD COLUMN IF NOT EXISTS no_marque bigint,
  ADD COLUMN IF NOT EXISTS no_pays bigint, ADD COLUMN IF NOT EXISTS no_sous_famille bigint,
  ADD COLUMN IF NOT EXISTS pm boolean DEFAULT false, ADD COLUMN IF NOT EXISTS poids numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tailleenachat integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tailleenvente integer DEFAULT 0, ADD COLUMN IF NOT EXISTS unite integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS volume numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS zonage text;
CREATE TABLE IF NOT EXISTS si_modele (no_si_modele bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_modele ADD COLUMN IF NOT EXISTS no_modele bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS critmod (no_critmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS coderef integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS derniere_date_liv timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_colisgrille bigint, ADD COLUMN IF NOT EXISTS no_colisgrille1 bigint,
  ADD COLUMN IF NOT EXISTS no_colisgrille2 bigint, ADD COLUMN IF NOT EXISTS no_colisgrille3 bigint,
  ADD COLUMN IF NOT EXISTS no_colisgrille4 bigint, ADD COLUMN IF NOT EXISTS no_collection bigint,
  ADD COLUMN IF NOT EXISTS no_modele bigint, ADD COLUMN IF NOT EXISTS no_niveau1 bigint,
  ADD COLUMN IF NOT EXISTS no_niveau2 bigint, ADD COLUMN IF NOT EXISTS no_niveau3 bigint,
  ADD COLUMN IF NOT EXISTS no_niveau4 bigint, ADD COLUMN IF NOT EXISTS no_saison bigint,
  ADD COLUMN IF NOT EXISTS no_sequencephoto bigint, ADD COLUMN IF NOT EXISTS pm boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS premiere_date_liv timestamp,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_dispo boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_n_artavecstockmin integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_n_artenalerte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_n_artencde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_n_artenstock integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_updaterecherche timestamp, ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS vrac boolean DEFAULT false, ADD COLUMN IF NOT EXISTS zonage text;
CREATE TABLE IF NOT EXISTS article (no_article bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE article ADD COLUMN IF NOT EXISTS canet numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS catheo numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS derniere_date_vte timestamp, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_dispotaille bigint, ADD COLUMN IF NOT EXISTS no_libtaille bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_prelevement bigint,
  ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pa_hc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS paht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS premiere_date_vte timestamp, ADD COLUMN IF NOT EXISTS pva numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvaht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvb numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvd numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pve numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvf numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qcde integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qcim integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qcip integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qloc integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qlv integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qrc integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qrd integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qret integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qrev integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qsm integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qtraem integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtrarep integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qvs integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qvt integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS std integer DEFAULT 0, ADD COLUMN IF NOT EXISTS stock integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS code (no_code bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE code ADD COLUMN IF NOT EXISTS code text,
  ADD COLUMN IF NOT EXISTS iteration_peremption integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS type integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS critcode (no_critcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE critcode ADD COLUMN IF NOT EXISTS no_code bigint, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_dispotaille bigint, ADD COLUMN IF NOT EXISTS no_libtaille bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS codemag (no_codemag bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE codemag ADD COLUMN IF NOT EXISTS no_prelevement bigint,
  ADD COLUMN IF NOT EXISTS pva numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvaht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS dispotaille (no_dispotaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE dispotaille ADD COLUMN IF NOT EXISTS coderef integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_dispo timestamp, ADD COLUMN IF NOT EXISTS date_dispopack timestamp,
  ADD COLUMN IF NOT EXISTS date_mep timestamp, ADD COLUMN IF NOT EXISTS dispo integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS dispopack integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libellefour text,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_libtaille bigint,
  ADD COLUMN IF NOT EXISTS no_modele bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stockfourn integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS vractaille boolean DEFAULT false, ADD COLUMN IF NOT EXISTS zonage text;
CREATE TABLE IF NOT EXISTS libelleproduit (no_libelleproduit bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE libelleproduit ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tailleenachat integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tailleenvente integer DEFAULT 0, ADD COLUMN IF NOT EXISTS unite integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS maxtable (max_no_interne bigint);
ALTER TABLE maxtable ADD COLUMN IF NOT EXISTS nomtable text PRIMARY KEY;
CREATE TABLE IF NOT EXISTS mappage (nomtable text);
ALTER TABLE mappage ADD COLUMN IF NOT EXISTS rno_interne bigint, ADD COLUMN IF NOT EXISTS vno_interne bigint;
CREATE TABLE IF NOT EXISTS tabledouble (no_tabledouble bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tabledouble ADD COLUMN IF NOT EXISTS no_tablefusion bigint, ADD COLUMN IF NOT EXISTS nomtable text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS refkey text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tmpmodele (no_tmpmodele bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tmpmodele ADD COLUMN IF NOT EXISTS dateinsert timestamp,
  ADD COLUMN IF NOT EXISTS datemodification timestamp, ADD COLUMN IF NOT EXISTS groupinsert text,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tableprepare (no_tableprepare bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tableprepare ADD COLUMN IF NOT EXISTS annuler boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS dateinsert timestamp, ADD COLUMN IF NOT EXISTS nbcolis integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS nomtable text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS transporteur text;
CREATE TABLE IF NOT EXISTS tablepreparecritmod (no_tablepreparecritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tablepreparecritmod ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_tableprepare bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS dettar (no_dettar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE dettar ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS detplan (no_detplan bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE detplan ADD COLUMN IF NOT EXISTS no_categorie1 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie2 bigint, ADD COLUMN IF NOT EXISTS no_categorie3 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie4 bigint, ADD COLUMN IF NOT EXISTS no_niveau1 bigint,
  ADD COLUMN IF NOT EXISTS no_niveau2 bigint, ADD COLUMN IF NOT EXISTS no_niveau3 bigint,
  ADD COLUMN IF NOT EXISTS no_niveau4 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS historique (no_historique bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE historique ADD COLUMN IF NOT EXISTS no_categorie1 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie2 bigint, ADD COLUMN IF NOT EXISTS no_categorie3 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie4 bigint, ADD COLUMN IF NOT EXISTS no_modele bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS location (no_location bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE location ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_ligcdecli (no_si_ligcdecli bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_ligcdecli ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_detcdecli (no_si_detcdecli bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS si_critmod (no_si_critmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE si_critmod ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_si_site bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Customers and mailing
CREATE TABLE IF NOT EXISTS membre (no_membre bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE membre ADD COLUMN IF NOT EXISTS aa1 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS aa2 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS aa3 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS chef boolean DEFAULT false, ADD COLUMN IF NOT EXISTS crit1 text,
  ADD COLUMN IF NOT EXISTS crit2 text, ADD COLUMN IF NOT EXISTS crit3 text,
  ADD COLUMN IF NOT EXISTS ident text, ADD COLUMN IF NOT EXISTS jj1 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS jj2 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS jj3 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS mail text, ADD COLUMN IF NOT EXISTS memo text,
  ADD COLUMN IF NOT EXISTS mm1 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS mm2 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS mm3 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_familleclient bigint,
  ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS prenom text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS raisonsociale text,
  ADD COLUMN IF NOT EXISTS sexe integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tarification integer DEFAULT 0, ADD COLUMN IF NOT EXISTS tel1 text,
  ADD COLUMN IF NOT EXISTS tel2 text;
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS date_create timestamp,
  ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_adresses bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS carte (no_carte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE carte ADD COLUMN IF NOT EXISTS date_emit timestamp,
  ADD COLUMN IF NOT EXISTS date_passage timestamp, ADD COLUMN IF NOT EXISTS date_validite timestamp,
  ADD COLUMN IF NOT EXISTS montant_cadeaux numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS n_article integer DEFAULT 0, ADD COLUMN IF NOT EXISTS n_passage integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS n_point numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_typecarte bigint, ADD COLUMN IF NOT EXISTS p_rem numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS total_article integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS total_passage integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS total_vente numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS vente numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS typecarte (no_typecarte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS cartemagasin (no_cartemagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cartemagasin ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_typecarte bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS codecarte (no_codecarte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE codecarte ADD COLUMN IF NOT EXISTS no_carte bigint, ADD COLUMN IF NOT EXISTS no_code bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS cachemembre (no_cachemembre bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cachemembre ADD COLUMN IF NOT EXISTS cle text, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS prefix text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS re_client (champ text);
ALTER TABLE re_client ADD COLUMN IF NOT EXISTS no_membre bigint;
CREATE TABLE IF NOT EXISTS clidiffusion (no_clidiffusion bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE clidiffusion ADD COLUMN IF NOT EXISTS canal integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tagmeta text;
CREATE TABLE IF NOT EXISTS clidiffusionlien (no_clidiffusionlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE clidiffusionlien ADD COLUMN IF NOT EXISTS no_clidiffusion bigint,
  ADD COLUMN IF NOT EXISTS no_membre bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mailing (no_mailing bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS date_clo timestamp, ADD COLUMN IF NOT EXISTS date_exp timestamp,
  ADD COLUMN IF NOT EXISTS datecreation timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0, ADD COLUMN IF NOT EXISTS params text,
  ADD COLUMN IF NOT EXISTS percentprepa integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS stat text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mailingmembre (no_mailingmembre bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mailingmembre ADD COLUMN IF NOT EXISTS no_bon bigint, ADD COLUMN IF NOT EXISTS no_mailing bigint,
  ADD COLUMN IF NOT EXISTS no_membre bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Sales, payments, vouchers and prepaid cards
CREATE TABLE IF NOT EXISTS entvte (no_entvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS caisse integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS flag_type integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_vendeur bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS ligvte (no_ligvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS keytlr bigint,
  ADD COLUMN IF NOT EXISTS modeecole boolean DEFAULT false, ADD COLUMN IF NOT EXISTS n_debit bigint,
  ADD COLUMN IF NOT EXISTS no_carte bigint, ADD COLUMN IF NOT EXISTS no_entvte bigint,
  ADD COLUMN IF NOT EXISTS no_ligvteann bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS signature text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS detvte (no_detvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS code_tva text,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS dateliv timestamp,
  ADD COLUMN IF NOT EXISTS defectueux boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS ecotaxettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS garantiedure text, ADD COLUMN IF NOT EXISTS garantielegale text,
  ADD COLUMN IF NOT EXISTS gdefectueux boolean DEFAULT false, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_article bigint, ADD COLUMN IF NOT EXISTS no_classification bigint,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_libelleproduit bigint,
  ADD COLUMN IF NOT EXISTS no_ligvte bigint, ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvt numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvtttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvuht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvuttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_vte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remise numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remiseartht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseartttc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remiseht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS p100solde numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS service boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe1_1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS taxe1_2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tva numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS valeur_taxe1_1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valeur_taxe1_2 numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS tvavte (no_tvavte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS code_tva text,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS ecotaxettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_ligvte bigint, ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvtttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseartht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseartttc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remiseht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remisettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS tva numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS modreg (no_modreg bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_ligvte bigint, ADD COLUMN IF NOT EXISTS no_monnaies bigint,
  ADD COLUMN IF NOT EXISTS no_reglement bigint, ADD COLUMN IF NOT EXISTS no_rev_reglement bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS rg numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS type_reg text;
CREATE TABLE IF NOT EXISTS reglement (no_reglement bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS libellecourt text, ADD COLUMN IF NOT EXISTS no_monnaies bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseaveugle boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS type_reg text;
CREATE TABLE IF NOT EXISTS rev_reglement (no_rev_reglement bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE rev_reglement ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS type_reg text;
CREATE TABLE IF NOT EXISTS bon (no_bon bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE bon ADD COLUMN IF NOT EXISTS date_emis timestamp, ADD COLUMN IF NOT EXISTS date_retour timestamp,
  ADD COLUMN IF NOT EXISTS date_validite timestamp, ADD COLUMN IF NOT EXISTS exterieur boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS infotva text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS list_info_tva text,
  ADD COLUMN IF NOT EXISTS montant numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS n_retour integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_code bigint, ADD COLUMN IF NOT EXISTS no_ligvte bigint,
  ADD COLUMN IF NOT EXISTS no_membre bigint, ADD COLUMN IF NOT EXISTS no_modreg bigint,
  ADD COLUMN IF NOT EXISTS no_monnaies bigint, ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint,
  ADD COLUMN IF NOT EXISTS pluscher boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS pourcentage numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reservation integer DEFAULT 0, ADD COLUMN IF NOT EXISTS seuil numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS transac_guid text,
  ADD COLUMN IF NOT EXISTS type_bon integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS cp_param (no_cp_param bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cp_param ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS cp_carte (no_cp_carte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cp_carte ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS date_depart timestamp,
  ADD COLUMN IF NOT EXISTS date_validite timestamp, ADD COLUMN IF NOT EXISTS no_code bigint,
  ADD COLUMN IF NOT EXISTS no_cp_param bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS valeur numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS vendue boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS verrou boolean DEFAULT false;
CREATE TABLE IF NOT EXISTS cp_magasin (no_cp_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cp_magasin ADD COLUMN IF NOT EXISTS no_cp_param bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS re_critmod (champ text);
ALTER TABLE re_critmod ADD COLUMN IF NOT EXISTS no_critmod bigint;

-- Sales-side services
CREATE TABLE IF NOT EXISTS ts_params (no_ts_params bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ts_params ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS optionxml text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS ts_suivis (no_ts_suivis bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ts_suivis ADD COLUMN IF NOT EXISTS datecreation timestamp,
  ADD COLUMN IF NOT EXISTS dateenvoie timestamp, ADD COLUMN IF NOT EXISTS daterecuperation timestamp,
  ADD COLUMN IF NOT EXISTS dateretour timestamp, ADD COLUMN IF NOT EXISTS no_detvte bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_ts_params bigint, ADD COLUMN IF NOT EXISTS noteclient text,
  ADD COLUMN IF NOT EXISTS noteservice text, ADD COLUMN IF NOT EXISTS pvt numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reglementfait boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS ts_critmod (no_ts_critmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ts_critmod ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_libtaille bigint, ADD COLUMN IF NOT EXISTS no_ts_suivis bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS topventeent (no_topventeent bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE topventeent ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS topvente (no_topvente bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE topvente ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS info1 text,
  ADD COLUMN IF NOT EXISTS info2 text, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_topventeent bigint REFERENCES topventeent(no_topventeent) ON DELETE CASCADE,
  ADD COLUMN IF NOT EXISTS position integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS freepry (no_freepry bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE freepry ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS codeclassification text,
  ADD COLUMN IF NOT EXISTS cptvte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS email text,
  ADD COLUMN IF NOT EXISTS exclient text, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS montantch numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS no_classification bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS pvttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS re_freepry (champ text);
ALTER TABLE re_freepry ADD COLUMN IF NOT EXISTS no_freepry bigint;
CREATE TABLE IF NOT EXISTS entremisebanque (no_entremisebanque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entremisebanque ADD COLUMN IF NOT EXISTS code_remise text, ADD COLUMN IF NOT EXISTS date timestamp,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS no_comptebanque bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS remisebanque (no_remisebanque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE remisebanque ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS budget (no_budget bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE budget ADD COLUMN IF NOT EXISTS montant numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_classification bigint, ADD COLUMN IF NOT EXISTS no_collection bigint,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_marque bigint,
  ADD COLUMN IF NOT EXISTS qte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS objectif (no_objectif bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE objectif ADD COLUMN IF NOT EXISTS ca_prev numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS objectifs_vendeur (no_objectifs_vendeur bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE objectifs_vendeur ADD COLUMN IF NOT EXISTS ca_prev numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS no_vendeur bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS compterpassage (no_compterpassage bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE compterpassage ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS heure timestamp,
  ADD COLUMN IF NOT EXISTS idcapteur integer DEFAULT 0, ADD COLUMN IF NOT EXISTS idmachine integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS passage integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sens integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_lastmaj timestamp,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tagmeta text;

-- Store movements (mvt*)
CREATE TABLE IF NOT EXISTS mvtent (no_mvtent bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtent ADD COLUMN IF NOT EXISTS autocoef boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS frais numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS fraiscoef numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS multi boolean DEFAULT false, ADD COLUMN IF NOT EXISTS no_collection bigint,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_membrevte bigint, ADD COLUMN IF NOT EXISTS optionent integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS parite numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS politiquedesaisie integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS politiqueprixboutique integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS politiqueprixcession integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tarification integer DEFAULT 0, ADD COLUMN IF NOT EXISTS textinfo text,
  ADD COLUMN IF NOT EXISTS typeventeinternet integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS mvtmagasin (no_mvtmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS action boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS anciencode bigint, ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code_ent bigint, ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS coef_pa_taxe numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS date_ent timestamp,
  ADD COLUMN IF NOT EXISTS date_modif timestamp, ADD COLUMN IF NOT EXISTS date_vte timestamp,
  ADD COLUMN IF NOT EXISTS datevaleur timestamp, ADD COLUMN IF NOT EXISTS datevalidation timestamp,
  ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS flag_type integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS keytlr bigint,
  ADD COLUMN IF NOT EXISTS mag bigint, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS modifsens boolean DEFAULT false, ADD COLUMN IF NOT EXISTS no_collection bigint,
  ADD COLUMN IF NOT EXISTS no_entmvt bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_magasinlien bigint, ADD COLUMN IF NOT EXISTS no_mvtent bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasinclone bigint, ADD COLUMN IF NOT EXISTS no_mvtmagasinlien bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS print integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sens integer DEFAULT 0, ADD COLUMN IF NOT EXISTS soustype integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS soustypeclone integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_dateoriginale timestamp,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_qt_a integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_qt_mvt integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_qt_mvtcde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tag text, ADD COLUMN IF NOT EXISTS tagmeta text,
  ADD COLUMN IF NOT EXISTS tagvte text, ADD COLUMN IF NOT EXISTS typeent integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS mvtlig (no_mvtlig bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtlig ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code_ligne bigint, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS keytlr bigint,
  ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_entmvt bigint, ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_qt_a integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_qt_mvt integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_qt_mvtcde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tag text;
CREATE TABLE IF NOT EXISTS mvtdet (no_mvtdet bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtdet ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS manuel integer DEFAULT 0, ADD COLUMN IF NOT EXISTS metriquepv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS metriqueqte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS no_mvtlig bigint, ADD COLUMN IF NOT EXISTS ordre integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS paht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS paht2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pcf numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pcf2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvht2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvttc2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_a integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_cde integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_mvt integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_mvtcde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qtegratuite integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t_code_tva text,
  ADD COLUMN IF NOT EXISTS t_datevaleur timestamp, ADD COLUMN IF NOT EXISTS t_flag_type integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_maj integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_sens integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_soustype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_taxe1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_taxe2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS t_tva numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_typeent integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tarification integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS mvtdetdate (no_mvtdetdate bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtdetdate ADD COLUMN IF NOT EXISTS datevaleur timestamp,
  ADD COLUMN IF NOT EXISTS no_mvtdet bigint, ADD COLUMN IF NOT EXISTS qt_mvt integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_mvtcde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mvtcde (no_mvtcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtcde ADD COLUMN IF NOT EXISTS coefpa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_entcde bigint, ADD COLUMN IF NOT EXISTS no_entmvt bigint,
  ADD COLUMN IF NOT EXISTS no_magasinrec bigint, ADD COLUMN IF NOT EXISTS no_mvtent bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mvtrec (no_mvtrec bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtrec ADD COLUMN IF NOT EXISTS no_entmvt bigint, ADD COLUMN IF NOT EXISTS no_magasinrec bigint,
  ADD COLUMN IF NOT EXISTS no_mvtent bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mvtmagasinlien (no_mvtmagasinlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtmagasinlien ADD COLUMN IF NOT EXISTS no_mvtmagasinref bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasinvers bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text;

-- Supplier orders and receptions
CREATE TABLE IF NOT EXISTS entcde (no_entcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entcde ADD COLUMN IF NOT EXISTS action integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false, ADD COLUMN IF NOT EXISTS code_ent bigint,
  ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS date_ent timestamp,
  ADD COLUMN IF NOT EXISTS date_vte timestamp, ADD COLUMN IF NOT EXISTS datevaleur timestamp,
  ADD COLUMN IF NOT EXISTS entmulti bigint, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS flag_type integer DEFAULT 0, ADD COLUMN IF NOT EXISTS frais numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS keytlr bigint,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS majattend boolean DEFAULT false, ADD COLUMN IF NOT EXISTS majpv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS multi boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_double_monnaie bigint,
  ADD COLUMN IF NOT EXISTS no_entcdeclone bigint, ADD COLUMN IF NOT EXISTS no_entcdelien bigint,
  ADD COLUMN IF NOT EXISTS no_entech bigint, ADD COLUMN IF NOT EXISTS no_fournisseur bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_magasinlien bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS parite numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS patheo_ann numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS patheo_liv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS print integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_ann integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtreel_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reliquat boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS typeent integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS ligcde (no_ligcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ligcde ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code_ligne bigint, ADD COLUMN IF NOT EXISTS date_liv timestamp,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS ligmulti bigint, ADD COLUMN IF NOT EXISTS no_colisgrille bigint,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_entcde bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS patheo_ann numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS patheo_liv numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_ann integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtecolis integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qtreel_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reliquat boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text;
CREATE TABLE IF NOT EXISTS detcde (no_detcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS metriquepv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS metriqueqte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS no_ligcde bigint, ADD COLUMN IF NOT EXISTS no_pamonnaies bigint,
  ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pa2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pa_hc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pa_hc2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pcf numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pcf2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvht2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_a integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_ann integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_lcde integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_mvtcde integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_reliquat integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qtegratuite integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS statutvte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe2 numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS entmvt (no_entmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code_ent bigint, ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_ent timestamp, ADD COLUMN IF NOT EXISTS datevaleur timestamp,
  ADD COLUMN IF NOT EXISTS entmulti bigint, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS flag_type integer DEFAULT 0, ADD COLUMN IF NOT EXISTS frais numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS keytlr bigint,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS majattend boolean DEFAULT false, ADD COLUMN IF NOT EXISTS majpv boolean DEFAULT true,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS multi boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_double_monnaie bigint,
  ADD COLUMN IF NOT EXISTS no_entcde bigint, ADD COLUMN IF NOT EXISTS no_entech bigint,
  ADD COLUMN IF NOT EXISTS no_entmvtclone bigint, ADD COLUMN IF NOT EXISTS no_entmvtlien bigint,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS parite numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS print integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text,
  ADD COLUMN IF NOT EXISTS tagmeta text, ADD COLUMN IF NOT EXISTS typeent integer DEFAULT 0;
CREATE TABLE IF NOT EXISTS ligmvt (no_ligmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ligmvt ADD COLUMN IF NOT EXISTS annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code_ligne bigint, ADD COLUMN IF NOT EXISTS date_liv timestamp,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS ligmulti bigint, ADD COLUMN IF NOT EXISTS no_colisgrille bigint,
  ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_entmvt bigint,
  ADD COLUMN IF NOT EXISTS no_ligcde bigint, ADD COLUMN IF NOT EXISTS no_ligmvtlien bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtecolis integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reliquat boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS tag text;
CREATE TABLE IF NOT EXISTS detmvt (no_detmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE detmvt ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS metriquepv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS metriqueqte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS no_detcde bigint, ADD COLUMN IF NOT EXISTS no_ligmvt bigint,
  ADD COLUMN IF NOT EXISTS no_pamonnaies bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pa2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pa_hc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pa_hc2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pcf numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pcf2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pv2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_ann integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_cde integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_lcde integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_liv integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qt_reliquat integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qtegratuite integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_datevaleur timestamp, ADD COLUMN IF NOT EXISTS t_flag_type integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_maj integer DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS taxe2 numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS pamonnaies (no_pamonnaies bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE pamonnaies ADD COLUMN IF NOT EXISTS no_article bigint, ADD COLUMN IF NOT EXISTS no_detcde bigint,
  ADD COLUMN IF NOT EXISTS no_detmvt bigint, ADD COLUMN IF NOT EXISTS no_monnaies bigint,
  ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pa_hc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS entech (no_entech bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entech ADD COLUMN IF NOT EXISTS date_ent timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_fournisseur bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS valorisation (no_valorisation bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE valorisation ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_dispotaille bigint, ADD COLUMN IF NOT EXISTS no_profil bigint,
  ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pcf numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS valorisationlien (no_valorisationlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE valorisationlien ADD COLUMN IF NOT EXISTS no_ligmvt bigint,
  ADD COLUMN IF NOT EXISTS no_valorisation bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Barcode batches
CREATE TABLE IF NOT EXISTS barreent (no_barreent bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE barreent ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date_modif timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS lienauto boolean DEFAULT false, ADD COLUMN IF NOT EXISTS ndemarque bigint,
  ADD COLUMN IF NOT EXISTS no_invent bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_magasinlien bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_profil bigint, ADD COLUMN IF NOT EXISTS no_soldeentete bigint,
  ADD COLUMN IF NOT EXISTS notask bigint, ADD COLUMN IF NOT EXISTS option text,
  ADD COLUMN IF NOT EXISTS politiquedesaisie integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS soustype integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_n_codes_maj integer DEFAULT 0, ADD COLUMN IF NOT EXISTS t_qte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tag text, ADD COLUMN IF NOT EXISTS transporteur text,
  ADD COLUMN IF NOT EXISTS typeent integer DEFAULT 0, ADD COLUMN IF NOT EXISTS urllog text;
CREATE TABLE IF NOT EXISTS barrelien (no_barrelien bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE barrelien ADD COLUMN IF NOT EXISTS no_barreent bigint, ADD COLUMN IF NOT EXISTS no_entcde bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS barrecode (no_barrecode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE barrecode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS codeid text,
  ADD COLUMN IF NOT EXISTS date_modif timestamp, ADD COLUMN IF NOT EXISTS no_barreent bigint,
  ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtemaj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS enttrabar (no_enttrabar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE enttrabar ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS n_codes_maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS soustype integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tracode (no_tracode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tracode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_enttrabar bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_magasinlien bigint, ADD COLUMN IF NOT EXISTS qte_d numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qte_m numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tralienbar (no_tralienbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tralienbar ADD COLUMN IF NOT EXISTS no_enttrabar bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS entrecbar (no_entrecbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entrecbar ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS n_codes_maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS reccode (no_reccode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE reccode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_entrecbar bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qte_d numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qte_m numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lienrecbar (no_lienrecbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lienrecbar ADD COLUMN IF NOT EXISTS no_entcde bigint, ADD COLUMN IF NOT EXISTS no_entrecbar bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS entmvtbar (no_entmvtbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entmvtbar ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS n_codes_maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mvtcode (no_mvtcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtcode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_entmvtbar bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qte_d numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qte_m numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS entprixbar (no_entprixbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entprixbar ADD COLUMN IF NOT EXISTS alsarticle bigint[], ADD COLUMN IF NOT EXISTS code text,
  ADD COLUMN IF NOT EXISTS code_magasin smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS code_modele text,
  ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS date timestamp,
  ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS libelle_niveau1 text, ADD COLUMN IF NOT EXISTS libelle_niveau2 text,
  ADD COLUMN IF NOT EXISTS libelle_niveau3 text, ADD COLUMN IF NOT EXISTS libelle_niveau4 text,
  ADD COLUMN IF NOT EXISTS libelle_taille text, ADD COLUMN IF NOT EXISTS magnom text,
  ADD COLUMN IF NOT EXISTS magville text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS n_codes_maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS nb_code integer DEFAULT 0, ADD COLUMN IF NOT EXISTS ndemarque integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_article bigint, ADD COLUMN IF NOT EXISTS no_code bigint,
  ADD COLUMN IF NOT EXISTS no_collection bigint,
  ADD COLUMN IF NOT EXISTS no_libtaille bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_soldeentete bigint,
  ADD COLUMN IF NOT EXISTS no_soldemagasin bigint, ADD COLUMN IF NOT EXISTS nom_code text,
  ADD COLUMN IF NOT EXISTS nomsociete text, ADD COLUMN IF NOT EXISTS pv_chp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sm_valide_fiche integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS prixcode (no_prixcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE prixcode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_entprixbar bigint, ADD COLUMN IF NOT EXISTS pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qte_d numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qte_m numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS entinvbar (no_entinvbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE entinvbar ADD COLUMN IF NOT EXISTS coef_pa numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS date timestamp, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS memo text, ADD COLUMN IF NOT EXISTS n_codes_maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_invent bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invcode (no_invcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invcode ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS no_entinvbar bigint,
  ADD COLUMN IF NOT EXISTS qte_d numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qte_m numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Stock counts
CREATE TABLE IF NOT EXISTS invent (no_invent bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invent ADD COLUMN IF NOT EXISTS date timestamp,
  ADD COLUMN IF NOT EXISTS date_derniere_prepa timestamp, ADD COLUMN IF NOT EXISTS filtre text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS newformat boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS no_entmvt bigint, ADD COLUMN IF NOT EXISTS no_monnaies bigint,
  ADD COLUMN IF NOT EXISTS percentprepa integer DEFAULT 0, ADD COLUMN IF NOT EXISTS priv boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stat integer DEFAULT 0, ADD COLUMN IF NOT EXISTS state integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invmagasin (no_invmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invmagasin ADD COLUMN IF NOT EXISTS no_invent bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invarticle (no_invarticle bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invarticle ADD COLUMN IF NOT EXISTS decote numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_article bigint, ADD COLUMN IF NOT EXISTS no_invent bigint,
  ADD COLUMN IF NOT EXISTS no_invmagasin bigint, ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qsb integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qsi integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qsr integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtransit integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invcritmod (no_invcritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invcritmod ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_invent bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invnewarticle (no_invnewarticle bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invnewarticle ADD COLUMN IF NOT EXISTS decote numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS no_invmagasin bigint, ADD COLUMN IF NOT EXISTS pamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qsb integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qsi integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS qsr integer DEFAULT 0, ADD COLUMN IF NOT EXISTS qtransit integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS invnewcritmod (no_invnewcritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE invnewcritmod ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_invent bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Invoices
CREATE TABLE IF NOT EXISTS facture (no_facture bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE facture ADD COLUMN IF NOT EXISTS ac_adresse1 text, ADD COLUMN IF NOT EXISTS ac_adresse2 text,
  ADD COLUMN IF NOT EXISTS ac_adresse3 text, ADD COLUMN IF NOT EXISTS ac_code_naf text,
  ADD COLUMN IF NOT EXISTS ac_code_poste text, ADD COLUMN IF NOT EXISTS ac_nom text,
  ADD COLUMN IF NOT EXISTS ac_pays text, ADD COLUMN IF NOT EXISTS ac_raisonsociale text,
  ADD COLUMN IF NOT EXISTS ac_rcs text, ADD COLUMN IF NOT EXISTS ac_siret text,
  ADD COLUMN IF NOT EXISTS ac_tva_intra text, ADD COLUMN IF NOT EXISTS ac_ville text,
  ADD COLUMN IF NOT EXISTS acompte numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS action integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS annee integer DEFAULT 0, ADD COLUMN IF NOT EXISTS codefacture bigint,
  ADD COLUMN IF NOT EXISTS codefsoc text, ADD COLUMN IF NOT EXISTS datecreation timestamp,
  ADD COLUMN IF NOT EXISTS dateexigibilite timestamp, ADD COLUMN IF NOT EXISTS dateimpression timestamp,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS ecotaxettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS frais numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS heure timestamp,
  ADD COLUMN IF NOT EXISTS heureutc timestamp, ADD COLUMN IF NOT EXISTS modeecole boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS montantnet numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS montantpartaux text,
  ADD COLUMN IF NOT EXISTS n_ligne integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_familleclient bigint,
  ADD COLUMN IF NOT EXISTS no_last_facture bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_magasine bigint, ADD COLUMN IF NOT EXISTS no_membre bigint,
  ADD COLUMN IF NOT EXISTS no_rev_client bigint, ADD COLUMN IF NOT EXISTS no_rev_entite bigint,
  ADD COLUMN IF NOT EXISTS no_rev_profil bigint, ADD COLUMN IF NOT EXISTS no_societe bigint,
  ADD COLUMN IF NOT EXISTS no_societee bigint, ADD COLUMN IF NOT EXISTS nolien integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS nomlogiciel text, ADD COLUMN IF NOT EXISTS note text,
  ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvtttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remisettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sens integer DEFAULT 0, ADD COLUMN IF NOT EXISTS signature text,
  ADD COLUMN IF NOT EXISTS t_annulation boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS t_no_new_facture bigint, ADD COLUMN IF NOT EXISTS t_nolien integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ticket integer DEFAULT 0, ADD COLUMN IF NOT EXISTS tva numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS type integer DEFAULT 0, ADD COLUMN IF NOT EXISTS typeservice integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS typeversion integer DEFAULT 0, ADD COLUMN IF NOT EXISTS version bigint;
CREATE TABLE IF NOT EXISTS facturelig (no_facturelig bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE facturelig ADD COLUMN IF NOT EXISTS categorie1 text, ADD COLUMN IF NOT EXISTS categorie2 text,
  ADD COLUMN IF NOT EXISTS categorie3 text, ADD COLUMN IF NOT EXISTS categorie4 text,
  ADD COLUMN IF NOT EXISTS classificationlibelle text, ADD COLUMN IF NOT EXISTS code text,
  ADD COLUMN IF NOT EXISTS code_modele text, ADD COLUMN IF NOT EXISTS code_tva text,
  ADD COLUMN IF NOT EXISTS codeclassification text, ADD COLUMN IF NOT EXISTS coderef text,
  ADD COLUMN IF NOT EXISTS dateliv timestamp, ADD COLUMN IF NOT EXISTS ecotaxe boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS ecotaxettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS garantiedure text, ADD COLUMN IF NOT EXISTS garantielegale text,
  ADD COLUMN IF NOT EXISTS libelleproduit text, ADD COLUMN IF NOT EXISTS marque text,
  ADD COLUMN IF NOT EXISTS niveau1 text, ADD COLUMN IF NOT EXISTS niveau2 text,
  ADD COLUMN IF NOT EXISTS niveau3 text, ADD COLUMN IF NOT EXISTS niveau4 text,
  ADD COLUMN IF NOT EXISTS nligne integer DEFAULT 0, ADD COLUMN IF NOT EXISTS no_detvte bigint,
  ADD COLUMN IF NOT EXISTS no_facture bigint, ADD COLUMN IF NOT EXISTS no_facturelien bigint,
  ADD COLUMN IF NOT EXISTS no_mvtdet bigint, ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvtttc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvuht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvuttc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS qt_vte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remisettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS service boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS taille text,
  ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe1_1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS taxe1_2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS taxe2 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tva numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS unite text,
  ADD COLUMN IF NOT EXISTS valeur_taxe1_1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valeur_taxe1_2 numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS facturelien (no_facturelien bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE facturelien ADD COLUMN IF NOT EXISTS no_facture bigint, ADD COLUMN IF NOT EXISTS no_ligvte bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS facturemodreg (no_facturemodreg bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE facturemodreg ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_facturelien bigint, ADD COLUMN IF NOT EXISTS no_modreg bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS rg numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS type_reg text;
CREATE TABLE IF NOT EXISTS ligvtefacture (no_ligvtefacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ligvtefacture ADD COLUMN IF NOT EXISTS no_facture bigint,
  ADD COLUMN IF NOT EXISTS no_ligvte bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS mvtmagasinfacture (no_mvtmagasinfacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mvtmagasinfacture ADD COLUMN IF NOT EXISTS no_facture bigint,
  ADD COLUMN IF NOT EXISTS no_ligvte bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS tvafacture (no_tvafacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE tvafacture ADD COLUMN IF NOT EXISTS code_tva text,
  ADD COLUMN IF NOT EXISTS ecotaxeht numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS ecotaxettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_facture bigint, ADD COLUMN IF NOT EXISTS pvtht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvtttc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseartht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remiseartttc numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS remiseht numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remisettc numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS taxe1 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS tva numeric DEFAULT 0;
CREATE TABLE IF NOT EXISTS duplicata (no_duplicata bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE duplicata ADD COLUMN IF NOT EXISTS heure timestamp, ADD COLUMN IF NOT EXISTS motif text,
  ADD COLUMN IF NOT EXISTS no_facture bigint, ADD COLUMN IF NOT EXISTS no_rev_user bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS ticket integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS type_impression integer DEFAULT 0, ADD COLUMN IF NOT EXISTS version bigint;

-- Lot plans, promotions and markdowns
CREATE TABLE IF NOT EXISTS lotplan (no_lotplan bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lotplan ADD COLUMN IF NOT EXISTS datedebut timestamp, ADD COLUMN IF NOT EXISTS datefin timestamp,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_entmvt bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lotplanmagasin (no_lotplanmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lotplanmagasin ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_lotplan bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stock integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lot (no_lot bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lot ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS no_lotplan bigint,
  ADD COLUMN IF NOT EXISTS qte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lotprix (no_lotprix bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lotprix ADD COLUMN IF NOT EXISTS autoriser boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS newpv numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS newqte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS no_article bigint, ADD COLUMN IF NOT EXISTS no_lottaille bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS p100 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pv numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lottaille (no_lottaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lottaille ADD COLUMN IF NOT EXISTS no_libtaille bigint, ADD COLUMN IF NOT EXISTS no_lot bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lotcomposant (no_lotcomposant bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lotcomposant ADD COLUMN IF NOT EXISTS no_critmod bigint,
  ADD COLUMN IF NOT EXISTS no_libtaille bigint, ADD COLUMN IF NOT EXISTS no_lot bigint,
  ADD COLUMN IF NOT EXISTS qte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS lotcomposanttaille (no_lotcomposanttaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE lotcomposanttaille ADD COLUMN IF NOT EXISTS no_libtaille bigint,
  ADD COLUMN IF NOT EXISTS no_lotcomposant bigint, ADD COLUMN IF NOT EXISTS no_lottaille bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS promogroup (no_promogroup bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE promogroup ADD COLUMN IF NOT EXISTS isdernier boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS isfixe boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS isnonlimite boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS isroundeuro boolean DEFAULT false, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS montantbase numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS montantremise numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS no_lotplan bigint,
  ADD COLUMN IF NOT EXISTS pourcentage numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvfixe numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS remisemontant boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS solde boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS tousles boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS vterfs boolean DEFAULT false;
CREATE TABLE IF NOT EXISTS promounite (no_promounite bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE promounite ADD COLUMN IF NOT EXISTS filtrexml text, ADD COLUMN IF NOT EXISTS no_promogroup bigint,
  ADD COLUMN IF NOT EXISTS qte integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS soldeentete (no_soldeentete bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE soldeentete ADD COLUMN IF NOT EXISTS alldate boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS code text, ADD COLUMN IF NOT EXISTS date_debut timestamp,
  ADD COLUMN IF NOT EXISTS date_fin timestamp, ADD COLUMN IF NOT EXISTS internet boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS magasin boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS ndemarque integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS promotion boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS typearrondi text;
CREATE TABLE IF NOT EXISTS soldemagasin (no_soldemagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE soldemagasin ADD COLUMN IF NOT EXISTS acqtet integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS adqet integer DEFAULT 0, ADD COLUMN IF NOT EXISTS apamp numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS asquet integer DEFAULT 0, ADD COLUMN IF NOT EXISTS date1 timestamp,
  ADD COLUMN IF NOT EXISTS date2 timestamp, ADD COLUMN IF NOT EXISTS date3 timestamp,
  ADD COLUMN IF NOT EXISTS date4 timestamp, ADD COLUMN IF NOT EXISTS date5 timestamp,
  ADD COLUMN IF NOT EXISTS date6 timestamp, ADD COLUMN IF NOT EXISTS date_fin timestamp,
  ADD COLUMN IF NOT EXISTS description text, ADD COLUMN IF NOT EXISTS dqtet integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS isauto boolean DEFAULT false, ADD COLUMN IF NOT EXISTS madate timestamp,
  ADD COLUMN IF NOT EXISTS maheure timestamp, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS no_soldeentete bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS soldeprix (no_soldeprix bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE soldeprix ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS no_soldemagasin bigint, ADD COLUMN IF NOT EXISTS p1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS p2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS p3 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS p4 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS p5 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS p6 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvs1 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvs2 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvs3 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvs4 numeric DEFAULT 0, ADD COLUMN IF NOT EXISTS pvs5 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pvs6 numeric DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Alerts, tasks, definitions and system
CREATE TABLE IF NOT EXISTS alerte (no_alerte bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE alerte ADD COLUMN IF NOT EXISTS date date, ADD COLUMN IF NOT EXISTS filtre text,
  ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS nb_jours integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS type_alerte integer DEFAULT 0, ADD COLUMN IF NOT EXISTS valeur text;
CREATE TABLE IF NOT EXISTS alerte_article (no_alerte_article bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE alerte_article ADD COLUMN IF NOT EXISTS date_debut timestamp,
  ADD COLUMN IF NOT EXISTS date_fin timestamp, ADD COLUMN IF NOT EXISTS enalerte boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS no_alerte bigint, ADD COLUMN IF NOT EXISTS no_article bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS task (no_task bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE task ADD COLUMN IF NOT EXISTS date_modif timestamp, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS no_barreent bigint, ADD COLUMN IF NOT EXISTS no_ligvte bigint,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_mvtmagasin bigint,
  ADD COLUMN IF NOT EXISTS no_profil bigint, ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(),
  ADD COLUMN IF NOT EXISTS traite boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS traite2 boolean DEFAULT false, ADD COLUMN IF NOT EXISTS typeent integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS urllog text;
CREATE TABLE IF NOT EXISTS operations (no_operations bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE operations ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS definitions (no_definitions bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE definitions ADD COLUMN IF NOT EXISTS category integer DEFAULT 0, ADD COLUMN IF NOT EXISTS def text,
  ADD COLUMN IF NOT EXISTS enabled boolean DEFAULT false, ADD COLUMN IF NOT EXISTS libelle text,
  ADD COLUMN IF NOT EXISTS md5 text, ADD COLUMN IF NOT EXISTS no_profil text,
  ADD COLUMN IF NOT EXISTS path text, ADD COLUMN IF NOT EXISTS protected boolean DEFAULT false,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS revision integer DEFAULT 0, ADD COLUMN IF NOT EXISTS selector text,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now(), ADD COLUMN IF NOT EXISTS uid text;
CREATE TABLE IF NOT EXISTS mini_report_profil (no_mini_report_profil bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE mini_report_profil ADD COLUMN IF NOT EXISTS location text,
  ADD COLUMN IF NOT EXISTS no_definitions bigint, ADD COLUMN IF NOT EXISTS no_profil bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Column types 006's C# casts read exactly ((TypeQuarantaine)/(int) quarantaine, (int) typeent, (short) code_magasin), over earlier sections
DROP VIEW IF EXISTS _view_magasinc, _view_magasind, _view_magasinf7;
ALTER TABLE categorie1 ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE categorie2 ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE categorie3 ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE categorie4 ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE classification ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE critmod ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE entvte ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE familleclient ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE fournisseur ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE magasin ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE marque ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE membre ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE modele ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE mvtent ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE mvtmagasin ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE pays ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE societe ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE sous_famille ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE task ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE tmpmodele ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE typecarte ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE vendeur ALTER COLUMN quarantaine TYPE integer;
ALTER TABLE mvtmagasin ALTER COLUMN typeent DROP DEFAULT, ALTER COLUMN typeent TYPE integer USING NULLIF(typeent::text, '')::integer,
  ALTER COLUMN typeent SET DEFAULT 0;
ALTER TABLE magasin ALTER COLUMN code_magasin TYPE smallint;
CREATE VIEW _view_magasinc AS SELECT m.no_magasin AS no_magasinc, m.* FROM magasin AS m;
CREATE VIEW _view_magasind AS SELECT m.no_magasin AS no_magasind, m.* FROM magasin AS m;
CREATE VIEW _view_magasinf7 AS SELECT m.no_magasin AS no_magasinf7, m.* FROM magasin AS m;

-- SQL functions called by 006's queries
CREATE OR REPLACE FUNCTION polaris_unaccent(text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT translate($1, 'àâäáãåçéèêëíìîïñóòôöõúùûüýÿœÀÂÄÁÃÅÇÉÈÊËÍÌÎÏÑÓÒÔÖÕÚÙÛÜÝŸ', 'aaaaaaceeeeiiiinooooouuuuyyoAAAAAACEEEEIIIINOOOOOUUUUYY') $$;
CREATE OR REPLACE FUNCTION sdiv(numeric, numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS
$$ SELECT CASE WHEN $2 IS NULL OR $2 = 0 THEN 0 ELSE $1 / $2 END $$;
CREATE OR REPLACE FUNCTION coderef(integer, integer) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT CASE WHEN $1 IS NULL THEN '' ELSE $1::text || COALESCE(lpad($2::text, 3, '0'), '') END $$;
CREATE OR REPLACE FUNCTION coderefint(integer, integer) RETURNS bigint LANGUAGE sql IMMUTABLE AS
$$ SELECT CASE WHEN $1 IS NULL THEN NULL ELSE $1::bigint * 1000 + COALESCE($2, 0) END $$;
CREATE OR REPLACE FUNCTION calcodage(text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT ltrim(btrim($1), '0') $$;
CREATE OR REPLACE FUNCTION isemail(text) RETURNS boolean LANGUAGE sql IMMUTABLE AS
$$ SELECT COALESCE($1 ~* '^[^@[:space:]]+@[^@[:space:]]+\.[a-z]{2,}$', false) $$;
CREATE OR REPLACE FUNCTION getvalidtelforsms(text, bigint) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT CASE
    WHEN t IS NULL OR t = '' OR $1 LIKE '?!%' THEN NULL
    WHEN t ~ '^\+[0-9]{8,15}$' THEN t
    WHEN $2 = 1949696 AND t ~ '^0[67][0-9]{8}$' THEN '+33' || substr(t, 2)
    WHEN t ~ '^[0-9]{8,15}$' THEN t
    ELSE NULL END
   FROM (SELECT regexp_replace(COALESCE($1, ''), '[^0-9+]', '', 'g') AS t) AS x $$;
CREATE OR REPLACE FUNCTION formatmagasin(integer, text, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT concat_ws(' ', lpad(COALESCE($1, 0)::text, 3, '0'), NULLIF($2, ''), NULLIF($3, ''), '(' || NULLIF($4, '') || ')') $$;
CREATE OR REPLACE FUNCTION getentmvtclone(bigint) RETURNS bigint LANGUAGE sql STABLE AS
$$ WITH RECURSIVE c(no, depth) AS (SELECT $1, 0 UNION ALL
     SELECT e.no_entmvtclone, c.depth + 1 FROM entmvt AS e JOIN c ON e.no_entmvt = c.no WHERE e.no_entmvtclone IS NOT NULL AND c.depth < 64)
   SELECT no FROM c ORDER BY depth DESC LIMIT 1 $$;
CREATE OR REPLACE FUNCTION calcpasarticle() RETURNS void LANGUAGE plpgsql AS
$$ BEGIN END $$;

-- Views read by 006 (stock history by value date: typeent 2 correction, 64 emission, 128 reception, 192 wholesale; store filters; movement API; auto-tags)
CREATE OR REPLACE VIEW _view_histo_vte AS
  SELECT d.no_article, e.date_vte AS datevaleur, d.qt_vte AS qte, d.qt_vte * d.pamp AS paqte
  FROM detvte AS d JOIN ligvte AS l USING (no_ligvte) JOIN entvte AS e USING (no_entvte) WHERE d.quarantaine = 0;
CREATE OR REPLACE VIEW _view_histo_traemission AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 64 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false);
CREATE OR REPLACE VIEW _view_histo_traemissiontheorique AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 64 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false);
CREATE OR REPLACE VIEW _view_histo_trareception AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 128 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false);
CREATE OR REPLACE VIEW _view_histo_receptransit AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 128 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false);
CREATE OR REPLACE VIEW _view_histo_vtegros AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 192 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false);
CREATE OR REPLACE VIEW _view_histo_mvt AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt * COALESCE(d.t_sens, mm.sens, 1) AS qte, d.qt_mvt * COALESCE(d.t_sens, mm.sens, 1) * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 2 AND mm.maj = 2 AND NOT COALESCE(mm.annulation, false)
  UNION ALL
  SELECT d.no_article, e.date_ent, d.qt_liv, d.qt_liv * d.pa
  FROM detmvt AS d JOIN ligmvt AS l USING (no_ligmvt) JOIN entmvt AS e USING (no_entmvt) WHERE NOT e.annulation AND e.quarantaine = 0;
CREATE OR REPLACE VIEW _view_code_guid AS
  SELECT g AS no_code_guid, '*' || upper(substr(md5(random()::text || clock_timestamp()::text || g), 1, 10)) || '*' AS code
  FROM generate_series(1, 200) AS g;
CREATE OR REPLACE VIEW _view_mouvement AS
  SELECT mm.keytlr, m.code_magasin, ml.code_magasin AS code_magasinlien, mm.no_magasin, mm.no_magasinlien, me.libelle, mm.tag,
         mm.typeent AS typemvt, mm.soustype AS soustypemvt, me.no_fournisseur, mm.annulation, mm.t_lastmodif, mm.no_collection,
         mm.code_ent, mm.no_mvtent AS lien, mm.maj, (mm.t_qt_cde - mm.t_qt_mvtcde - mm.t_qt_a) > 0 AS reste,
         GREATEST(mm.t_qt_cde - mm.t_qt_mvtcde - mm.t_qt_a, 0) AS qterestant, mm.datevalidation AS datecreate, 'mvtmagasin'::text AS nomtable,
         mm.no_mvtmagasin
  FROM mvtmagasin AS mm LEFT JOIN mvtent AS me USING (no_mvtent)
  LEFT JOIN magasin AS m ON m.no_magasin = mm.no_magasin LEFT JOIN magasin AS ml ON ml.no_magasin = mm.no_magasinlien;
CREATE OR REPLACE VIEW _view_mouvementdet AS
  SELECT d.no_mvtdet AS nodet, d.qt_cde AS qtecde, d.qt_mvt AS qtemvt, d.qt_mvtcde AS qtemvtcde, d.qt_a AS qtea, d.t_lastmodif,
         mm.keytlr AS lien, l.tag AS tagligne, m.code_magasin, ml.code_magasin AS code_magasinlien, d.no_article, l.no_critmod
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  LEFT JOIN magasin AS m ON m.no_magasin = mm.no_magasin LEFT JOIN magasin AS ml ON ml.no_magasin = mm.no_magasinlien;

-- Default rows (16384) the code falls back on; 1949696 is France
INSERT INTO pays (no_pays, pays, codeiso, ue) VALUES (16384, '', '', false), (1949696, 'France', 'FR', true) ON CONFLICT DO NOTHING;
INSERT INTO monnaies (no_monnaies, nom, symbole, code_int) VALUES (16384, 'Euro', '€', 'EUR') ON CONFLICT DO NOTHING;
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES (16384) ON CONFLICT DO NOTHING;
INSERT INTO rev_entite (no_rev_entite, nom) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO societe (no_societe, nom, no_pays, no_rev_entite) VALUES (16384, '', 1949696, 16384) ON CONFLICT DO NOTHING;
INSERT INTO magasin (no_magasin, code_magasin, nom, no_societe, no_pays, no_monnaies, t_symbole) VALUES (16384, 1, '', 16384, 1949696, 16384, '€') ON CONFLICT DO NOTHING;
INSERT INTO profil (no_profil, libelle, no_magasin, no_rev_user) VALUES (16384, '', 16384, 16384) ON CONFLICT DO NOTHING;
INSERT INTO collection (no_collection, libelle, date_debut, no_saison) VALUES (16384, '', '2000-01-01', 16384) ON CONFLICT DO NOTHING;
INSERT INTO saison (no_saison, libelle) VALUES (16384, ''), (32768, '') ON CONFLICT DO NOTHING;
INSERT INTO niveau1 (no_niveau1, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO niveau2 (no_niveau2, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO niveau3 (no_niveau3, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO niveau4 (no_niveau4, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO categorie1 (no_categorie1, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO categorie2 (no_categorie2, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO categorie3 (no_categorie3, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO categorie4 (no_categorie4, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO classification (no_classification, libelle, code, t_coderef, t_niveau, terminal) VALUES (16384, '', '', '', 0, true) ON CONFLICT DO NOTHING;
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES (16384, 16384, '', 0) ON CONFLICT DO NOTHING;
INSERT INTO fournisseur (no_fournisseur, nom, no_pays) VALUES (16384, '', 1949696) ON CONFLICT DO NOTHING;
INSERT INTO marque (no_marque, nom, no_fournisseur) VALUES (16384, '', 16384) ON CONFLICT DO NOTHING;
INSERT INTO sous_famille (no_sous_famille, code_rfs, libelle) VALUES (16384, '', '') ON CONFLICT DO NOTHING;
INSERT INTO etiquette (no_etiquette, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO theme (no_theme, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
INSERT INTO groupetheme (no_groupetheme, libelle) VALUES (16384, '') ON CONFLICT DO NOTHING;
DO $$ BEGIN IF (SELECT last_value FROM polaris_no) < 49152 THEN PERFORM setval('polaris_no', 49152, false); END IF; END $$;

-- System-information lists the profiles subscribe to (ralrifen_Systeme.IMail.MetierMsg.SystemSend:
-- the stock alerts of ScanStockIdealAlerts...) and the address the messages go to.
CREATE TABLE IF NOT EXISTS profil_infosyst (no_profil_infosyst bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE profil_infosyst ADD COLUMN IF NOT EXISTS no_profil bigint, ADD COLUMN IF NOT EXISTS type_info integer NOT NULL DEFAULT 0;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS mail text;

-- end of 006_norteRo
-- Business-object framework (RepMetier / RepGestionBase), parameters and scheduled tasks
-- ---------------------------------------------------------------------------------------------

-- Tasks between stores (norteRo.Metier.MetierTask).

-- Product seasons (norteRo.Metier.BaseSetup.MetierSaison).

-- Sales targets per store and day / per salesperson and day (MetierObjectifMagasin/Vendeur).

-- Parameter values per location: whole base, store, station (poste = station name).
-- Keys are the parameter names in lower case.

-- Scheduled tasks: one row per task label with its stored arguments and last result.

-- Reference dates kept by scheduled tasks (CronTache.GetDateRef / InserDateRef).

-- 008_Filters (kept last: it only adds its columns to tables created above): the tables the built-in filter categories read (Categories/*.xml), the 19 tables
-- of the forced session filters (FilterComponent._CreateDataFilters) and the classification
-- functions of the RFS categories. Tables other parts also use get their columns with
-- ADD COLUMN IF NOT EXISTS, so that every part's columns are there whatever the order.
-- ---------------------------------------------------------------------------------------------
ALTER TABLE pays ADD COLUMN IF NOT EXISTS pays text, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS monnaies (no_monnaies bigint PRIMARY KEY);
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS nom text, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
ALTER TABLE societe ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_pays bigint,
  ADD COLUMN IF NOT EXISTS no_monnaies bigint, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
-- _view_magasinc and _view_magasind (the stores as credit / debit side) are created above (006).
CREATE OR REPLACE VIEW _view_magasinf7 AS SELECT m.no_magasin AS no_magasinf7, m.* FROM magasin AS m;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS no_adresses bigint, ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS adresses (no_adresses bigint PRIMARY KEY);
ALTER TABLE adresses ADD COLUMN IF NOT EXISTS code_postal text, ADD COLUMN IF NOT EXISTS ville text;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS prenom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS chef boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS no_familleclient bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS collection (no_collection bigint PRIMARY KEY);
ALTER TABLE collection ADD COLUMN IF NOT EXISTS libelle text, ADD COLUMN IF NOT EXISTS date_debut timestamp,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
ALTER TABLE marque ADD COLUMN IF NOT EXISTS nom text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS code_modele text NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_sous_famille bigint,
  ADD COLUMN IF NOT EXISTS no_classification bigint, ADD COLUMN IF NOT EXISTS no_categorie1 bigint, ADD COLUMN IF NOT EXISTS no_categorie2 bigint,
  ADD COLUMN IF NOT EXISTS no_categorie3 bigint, ADD COLUMN IF NOT EXISTS no_categorie4 bigint,
  ADD COLUMN IF NOT EXISTS propriete1 text, ADD COLUMN IF NOT EXISTS propriete2 text, ADD COLUMN IF NOT EXISTS propriete3 text,
  ADD COLUMN IF NOT EXISTS quarantaine smallint NOT NULL DEFAULT 0;

-- Label of a classification node as lists show it: "<code> - <label>" (the label alone when the
-- code is empty).
-- a, sep, b joined; the separator only when both sides are present.
-- Every classification number under the given nodes (the nodes themselves included), so that a
-- filter on a rayon also keeps the articles classified in its families and sub-families.
-- Data filters forced on the sessions of a profile (saved filter XML of 008; '' = none).
ALTER TABLE profil ADD COLUMN IF NOT EXISTS filtre_xml text NOT NULL DEFAULT '';

-- ---------------------------------------------------------------------------------------------
-- Accounting export (010_valsaNo TacheCompta and its journals). Shared tables are created if
-- absent and given the columns these jobs read (other parts add theirs the same way).
-- ---------------------------------------------------------------------------------------------

-- ADDSTR(a, sep, b) (also defined above for the filters): a and b joined by sep, the empty one
-- left out; NULL when both are NULL, so that a LEFT JOIN that found no account gives NULL (the
-- export's "addstr(compte, '|', libelle) IS NOT NULL").

ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_magasin integer;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_societe bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_monnaies bigint;

CREATE TABLE IF NOT EXISTS reglement (no_reglement bigint PRIMARY KEY);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS type_reg varchar(10);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS libelle varchar(100);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;

ALTER TABLE membre ADD COLUMN IF NOT EXISTS no_familleclient bigint;
CREATE TABLE IF NOT EXISTS carte (no_carte bigint PRIMARY KEY);
ALTER TABLE carte ADD COLUMN IF NOT EXISTS no_membre bigint;

ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_modele bigint;
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;

CREATE TABLE IF NOT EXISTS code (no_code bigint PRIMARY KEY);
ALTER TABLE code ADD COLUMN IF NOT EXISTS code varchar(50);
CREATE TABLE IF NOT EXISTS bon (no_bon bigint PRIMARY KEY);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_code bigint;

-- Sale header: cloture = day closed, compta = already exported to accounting.
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS date_vte date;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS caisse smallint NOT NULL DEFAULT 0;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS cloture boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS compta boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS ligvte (no_ligvte bigint PRIMARY KEY);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_entvte bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_debit bigint NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_carte bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS typevente integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS libelle varchar(100) NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS detvte (no_detvte bigint PRIMARY KEY);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_ligvte bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_critmod bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_sous_famille bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvtttc numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvtht numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS tva numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS taxe1 numeric(9,4) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;

-- Payments of a sale line.
CREATE TABLE IF NOT EXISTS modreg (no_modreg bigint PRIMARY KEY);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_ligvte bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_reglement bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_bon bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS rg numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;

-- Till management of a day: cash banked per currency.
CREATE TABLE IF NOT EXISTS gestioncaisse (no_gestioncaisse bigint PRIMARY KEY);
ALTER TABLE gestioncaisse ADD COLUMN IF NOT EXISTS no_entvte bigint;
ALTER TABLE gestioncaisse ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE gestioncaisse ADD COLUMN IF NOT EXISTS remiseespece numeric(15,4) NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS entmvt (no_entmvt bigint PRIMARY KEY);
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS compta boolean NOT NULL DEFAULT false;

-- Journal codes per journal type (RepCommon.JournauxCompta), store or company, till (-1: all).
CREATE TABLE IF NOT EXISTS cpt_journal (no_cpt_journal bigint PRIMARY KEY);
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS codejournal varchar(10);
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS type integer NOT NULL DEFAULT 0;
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS no_societe bigint;
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS caisse integer NOT NULL DEFAULT -1;
ALTER TABLE cpt_journal ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;

-- Chart of accounts: an account ties to a payment mode, member, customer family, tax group or
-- (through cpt_liencomptarfs) sub-families; generic ones carry lien (RepCommon.CptCompte.Liens).
CREATE TABLE IF NOT EXISTS cpt_compte (no_cpt_compte bigint PRIMARY KEY);
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS compte varchar(20);
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS libelle varchar(100);
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_societe bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_reglement bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_membre bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_familleclient bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS lien integer;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS sens integer NOT NULL DEFAULT 0;
ALTER TABLE cpt_compte ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS cpt_liencomptarfs (no_cpt_liencomptarfs bigint PRIMARY KEY);
ALTER TABLE cpt_liencomptarfs ADD COLUMN IF NOT EXISTS no_cpt_compte bigint;
ALTER TABLE cpt_liencomptarfs ADD COLUMN IF NOT EXISTS no_sous_famille bigint;

-- NF525 audit trail kept in the database (RepGestionBase.PisteAuditNF525, fed by ULog.NF525).
CREATE TABLE IF NOT EXISTS audit_nf525 (no_audit_nf525 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE audit_nf525 ADD COLUMN IF NOT EXISTS date_audit timestamp NOT NULL DEFAULT now(),
  ADD COLUMN IF NOT EXISTS code integer NOT NULL, ADD COLUMN IF NOT EXISTS evenement text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS descriptif text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS source text NOT NULL DEFAULT '';

-- 002_StockIdeal: replenishment priority code per model (store codes joined by dots)
CREATE TABLE IF NOT EXISTS prioreappro (no_prioreappro bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE prioreappro ADD COLUMN IF NOT EXISTS no_critmod bigint, ADD COLUMN IF NOT EXISTS code_reappro text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
-- 003_Jaldadex: photos of the models, read by "Top photos" (EditionsPhotoTop) through
-- critmod.no_sequencephoto -> listesequencephoto; md5/size compared by the model import (012).
CREATE TABLE IF NOT EXISTS photo (no_photo bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE photo ADD COLUMN IF NOT EXISTS md5 text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS size bigint NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS image bytea;

-- 007_Clients (C1): starting balance of a member (MembreModif vCompte).
ALTER TABLE membre ADD COLUMN IF NOT EXISTS comptedepart numeric;

-- Photos (kind of media), file control of the importers (MD5 of the files already imported),
-- supplier codes of a reference mapped to the program's (ref_*), EDI flags (entvte.flag, entcde.flag2)
ALTER TABLE photo ADD COLUMN IF NOT EXISTS typemedia integer NOT NULL DEFAULT 0;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE entcde ADD COLUMN IF NOT EXISTS flag2 integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_magasin (no_ref_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_magasin ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_magasin text,
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_collection (no_ref_collection bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_collection ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_collection text,
  ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_saison (no_ref_saison bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_saison ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_saison text,
  ADD COLUMN IF NOT EXISTS no_saison bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_marque (no_ref_marque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_marque ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_marque text,
  ADD COLUMN IF NOT EXISTS no_marque bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_categorie1 (no_ref_categorie1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_categorie1 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_categorie1 text,
  ADD COLUMN IF NOT EXISTS no_categorie1 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_categorie2 (no_ref_categorie2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_categorie2 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_categorie2 text,
  ADD COLUMN IF NOT EXISTS no_categorie2 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_categorie3 (no_ref_categorie3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_categorie3 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_categorie3 text,
  ADD COLUMN IF NOT EXISTS no_categorie3 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_categorie4 (no_ref_categorie4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_categorie4 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_categorie4 text,
  ADD COLUMN IF NOT EXISTS no_categorie4 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_niveau1 (no_ref_niveau1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_niveau1 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_niveau1 text,
  ADD COLUMN IF NOT EXISTS no_niveau1 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_niveau2 (no_ref_niveau2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_niveau2 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_niveau2 text,
  ADD COLUMN IF NOT EXISTS no_niveau2 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_niveau3 (no_ref_niveau3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_niveau3 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_niveau3 text,
  ADD COLUMN IF NOT EXISTS no_niveau3 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_niveau4 (no_ref_niveau4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_niveau4 ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_niveau4 text,
  ADD COLUMN IF NOT EXISTS no_niveau4 bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_sous_famille (no_ref_sous_famille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_sous_famille ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_sous_famille text,
  ADD COLUMN IF NOT EXISTS no_sous_famille bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ref_rfs_modele (no_ref_rfs_modele bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_rfs_modele ADD COLUMN IF NOT EXISTS no_ref_sous_famille bigint, ADD COLUMN IF NOT EXISTS no_modele bigint,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
CREATE TABLE IF NOT EXISTS ref_famille (no_ref_famille bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE ref_famille ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_famille text,
  ADD COLUMN IF NOT EXISTS no_famille bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE ref_taille ADD COLUMN IF NOT EXISTS no_param_referencier bigint, ADD COLUMN IF NOT EXISTS code_taille text,
  ADD COLUMN IF NOT EXISTS libtaille text, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS filecontrol (no_filecontrol bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE filecontrol ADD COLUMN IF NOT EXISTS md5 text, ADD COLUMN IF NOT EXISTS size bigint,
  ADD COLUMN IF NOT EXISTS type bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
-- Movement documents (MetierMvt): random tags given to the transfers at validation
-- (MetierMvt.Validation reads a batch of them), partner reference of a customer (membre.ident).
CREATE OR REPLACE VIEW _view_code_guid AS
  SELECT g AS no_code_guid, upper(substr(replace(gen_random_uuid()::text, '-', ''), 1, 12)) AS code
  FROM generate_series(1, 100) AS g;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS ident text;
-- Photos (kind of media), file control of the importers (MD5 of the files already imported)
-- Supplier orders and receptions (006 MetierEntrer, MetierRecCde, MetierBarre, valuation).
-- Dated currency rates (MetierMonnaiesParites.LoadFromParite: last rate on or before the date,
-- else monnaies.parite).
CREATE TABLE IF NOT EXISTS parites (no_parites bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE parites ADD COLUMN IF NOT EXISTS no_monnaies bigint, ADD COLUMN IF NOT EXISTS date_parite date,
  ADD COLUMN IF NOT EXISTS parite numeric DEFAULT 0;
ALTER TABLE mvtlig ADD COLUMN IF NOT EXISTS ligmulti bigint;
-- Invoices (MetierFacture: buyer data of members, tax codes, signed duplicates), markdown plans (MetierSolde periods)
ALTER TABLE membre ADD COLUMN IF NOT EXISTS raisonsociale text, ADD COLUMN IF NOT EXISTS tva_intra text,
  ADD COLUMN IF NOT EXISTS code_naf text, ADD COLUMN IF NOT EXISTS siret text, ADD COLUMN IF NOT EXISTS rcs text;
ALTER TABLE taxe ADD COLUMN IF NOT EXISTS code text;
ALTER TABLE duplicata ADD COLUMN IF NOT EXISTS signature text;
ALTER TABLE soldeentete ADD COLUMN IF NOT EXISTS periode1 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS periode2 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS periode3 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS periode4 integer DEFAULT 0,
  ADD COLUMN IF NOT EXISTS periode5 integer DEFAULT 0, ADD COLUMN IF NOT EXISTS periode6 integer DEFAULT 0;
-- 009 receipt (TicketEpson, the saved sale read by piu_Ventes.MetierDebit), RFID serials
-- of the labels (EltronBon.CalculRFID), customer orders named by payments.
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_caissier bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS heure timestamp;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS ticket integer NOT NULL DEFAULT 1;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS exterieur boolean NOT NULL DEFAULT false;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_rev_entite bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pvtht numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pvtttc numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS message text;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_ligvtemodif bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS typedebit integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS comptecarte bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remisettc numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS statut integer NOT NULL DEFAULT 0;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS date_dif timestamp;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS valeurdevise numeric(15,4);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS taux numeric(15,6);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_cp_carte bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint;
ALTER TABLE duplicata ADD COLUMN IF NOT EXISTS no_ligvte bigint;
CREATE TABLE IF NOT EXISTS si_entcdecli (no_si_entcdecli bigint PRIMARY KEY);
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS typecommande integer NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS code_cde bigint NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS serialrfid (no_serialrfid bigint PRIMARY KEY);
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS nur bigint;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS gtin text;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS no_dispotaille bigint;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS code text;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
ALTER TABLE entrecbar ADD COLUMN IF NOT EXISTS op integer NOT NULL DEFAULT 0;
ALTER TABLE entmvtbar ADD COLUMN IF NOT EXISTS op integer NOT NULL DEFAULT 0;
ALTER TABLE serialrfid ADD COLUMN IF NOT EXISTS serialrfid bigint;
-- Supplier orders and receptions (006 MetierEntrer, MetierRecCde, MetierBarre, valuation).
-- Dated currency rates (MetierMonnaiesParites.LoadFromParite: last rate on or before the date,
-- else monnaies.parite).
-- Invoices (MetierFacture: buyer data of members, tax codes, signed duplicates), markdown plans (MetierSolde periods)

-- The till's sale engine (piu_Ventes MetierDebit/MetierJourneeVente): ended days, parked debits
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS terminee boolean DEFAULT false;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS enattente boolean DEFAULT false;
-- Vouchers, bank deposits, ticket-service follow-up, stores (006 MetierBon, MetierRemiseBanque,
-- MetierSuiviService, MetierMagasin).
-- Deposit lines moved onto their slip (MetierRemiseBanque: remisebanque.no_entremisebanque).
ALTER TABLE remisebanque ADD COLUMN IF NOT EXISTS no_entremisebanque bigint;
-- ISO 3166-1 codes of a country (MetierPays, MetierMagasin.IsAlgerie).
ALTER TABLE pays ADD COLUMN IF NOT EXISTS codeiso3166n1 smallint, ADD COLUMN IF NOT EXISTS codeiso3166a2 text,
  ADD COLUMN IF NOT EXISTS codeiso3166a3 text;
-- Parameter values per store and profile (quarantined with their store, MetierMagasin.InstructionDelete).
CREATE TABLE IF NOT EXISTS params_magasin_profil (no_params_magasin_profil bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE params_magasin_profil ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS no_profil bigint,
  ADD COLUMN IF NOT EXISTS params_key text, ADD COLUMN IF NOT EXISTS params_value text,
  ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
-- Staged models of the imports (012 IModeleNew, UtilitaireTmpModele: the date a model was
-- queued for the daemon, its automatic-import flag, the error text of its last creation).
ALTER TABLE tmpmodele ADD COLUMN IF NOT EXISTS datemodele timestamp,
  ADD COLUMN IF NOT EXISTS auto_importation boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS erreur text;
-- what a staged model is filed under (IModeleNew: a model staged again replaces the row of its collection).
ALTER TABLE tmpmodele ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_marque bigint,
  ADD COLUMN IF NOT EXISTS no_fournisseur bigint, ADD COLUMN IF NOT EXISTS no_classification bigint,
  ADD COLUMN IF NOT EXISTS no_modele bigint;
-- The label kind a sub-family gives to the models created in it (IModeleNew.CreationModele).
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS no_etiquette bigint;
-- Sales analysis (015 AnalyseRFS: the salesperson of a sale line) and the customer panel (015 HtmlFormat).
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_vendeur bigint;
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS actioncarte integer NOT NULL DEFAULT 0;
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS optionfidelite text;
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS optionpoint text;
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS magasins text NOT NULL DEFAULT '';
CREATE TABLE IF NOT EXISTS typecartecadeau (no_typecartecadeau bigint PRIMARY KEY);
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS no_typecarte bigint;
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS point integer NOT NULL DEFAULT 0;
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS montant numeric(15,4);
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS pourcentage numeric(9,4);
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS cheque boolean NOT NULL DEFAULT false;
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS libelle text;
ALTER TABLE typecartecadeau ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE cp_param ADD COLUMN IF NOT EXISTS rechargeable boolean NOT NULL DEFAULT false;
ALTER TABLE cp_param ADD COLUMN IF NOT EXISTS valeurmax boolean NOT NULL DEFAULT false;
ALTER TABLE cp_param ADD COLUMN IF NOT EXISTS maxvalue numeric(15,4) NOT NULL DEFAULT 0;

-- Stock counts, barcode batches and scan sessions (006 MetierInventaire, MetierBarre, MetierMvt.EntTraBar/TraCode)
-- Scanned codes of a count file: kept codes (maj = OpMaj.Conservation) are skipped by MAJINVBAR unless forced.
ALTER TABLE invcode ADD COLUMN IF NOT EXISTS maj integer DEFAULT 0;
-- A count line is keyed by its article and the store of its count, a counted colour by the colour
-- and its count (MetierInventaire upserts and deletes them by these pairs).
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM information_schema.key_column_usage WHERE table_name = 'invnewarticle' AND column_name = 'no_article' AND constraint_name LIKE '%pkey') THEN
    ALTER TABLE invnewarticle DROP CONSTRAINT IF EXISTS invnewarticle_pkey;
    ALTER TABLE invnewarticle ADD PRIMARY KEY (no_article, no_invmagasin);
  END IF;
  IF NOT EXISTS (SELECT 1 FROM information_schema.key_column_usage WHERE table_name = 'invnewcritmod' AND column_name = 'no_critmod' AND constraint_name LIKE '%pkey') THEN
    ALTER TABLE invnewcritmod DROP CONSTRAINT IF EXISTS invnewcritmod_pkey;
    ALTER TABLE invnewcritmod ADD PRIMARY KEY (no_critmod, no_invent);
  END IF;
END $$;
-- 009 price labels (EltronBon.LoadData reads the short classification of a model from the
-- end of its chain: class, sector, type), 014 barcode terminals.
-- The short labels (libellecourt, else libelle) of a classification and of its parents, from the
-- top level down to it; empty for none.
CREATE OR REPLACE FUNCTION getsclassificationcourt(bigint) RETURNS text[] LANGUAGE sql STABLE AS $$
  WITH RECURSIVE ch(no_classification, no_classificationlien, lib, n) AS (
    SELECT no_classification, no_classificationlien, COALESCE(NULLIF(libellecourt, ''), libelle, ''), 0 FROM classification WHERE no_classification = $1
    UNION ALL
    SELECT c.no_classification, c.no_classificationlien, COALESCE(NULLIF(c.libellecourt, ''), c.libelle, ''), ch.n + 1
      FROM classification AS c JOIN ch ON c.no_classification = ch.no_classificationlien WHERE ch.n < 50)
  SELECT COALESCE(array_agg(lib ORDER BY n DESC), '{}') FROM ch $$;
-- the labels of the classification chain, top level first (the staged-model imports of 012 name a sub-family by it).
CREATE OR REPLACE FUNCTION getnomclassification(bigint) RETURNS text[] LANGUAGE sql STABLE AS $$
  WITH RECURSIVE ch(no_classification, no_classificationlien, lib, n) AS (
    SELECT no_classification, no_classificationlien, libelle, 0 FROM classification WHERE no_classification = $1
    UNION ALL
    SELECT c.no_classification, c.no_classificationlien, c.libelle, ch.n + 1
      FROM classification AS c JOIN ch ON c.no_classification = ch.no_classificationlien WHERE ch.n < 50)
  SELECT COALESCE(array_agg(lib ORDER BY n DESC), '{}') FROM ch $$;
-- The free properties of a model (60) and of a colour (40) that the model imports read and write.
ALTER TABLE modele ADD COLUMN IF NOT EXISTS propriete1 text,
  ADD COLUMN IF NOT EXISTS propriete2 text,
  ADD COLUMN IF NOT EXISTS propriete3 text,
  ADD COLUMN IF NOT EXISTS propriete4 text,
  ADD COLUMN IF NOT EXISTS propriete5 text,
  ADD COLUMN IF NOT EXISTS propriete6 text,
  ADD COLUMN IF NOT EXISTS propriete7 text,
  ADD COLUMN IF NOT EXISTS propriete8 text,
  ADD COLUMN IF NOT EXISTS propriete9 text,
  ADD COLUMN IF NOT EXISTS propriete10 text,
  ADD COLUMN IF NOT EXISTS propriete11 text,
  ADD COLUMN IF NOT EXISTS propriete12 text,
  ADD COLUMN IF NOT EXISTS propriete13 text,
  ADD COLUMN IF NOT EXISTS propriete14 text,
  ADD COLUMN IF NOT EXISTS propriete15 text,
  ADD COLUMN IF NOT EXISTS propriete16 text,
  ADD COLUMN IF NOT EXISTS propriete17 text,
  ADD COLUMN IF NOT EXISTS propriete18 text,
  ADD COLUMN IF NOT EXISTS propriete19 text,
  ADD COLUMN IF NOT EXISTS propriete20 text,
  ADD COLUMN IF NOT EXISTS propriete21 text,
  ADD COLUMN IF NOT EXISTS propriete22 text,
  ADD COLUMN IF NOT EXISTS propriete23 text,
  ADD COLUMN IF NOT EXISTS propriete24 text,
  ADD COLUMN IF NOT EXISTS propriete25 text,
  ADD COLUMN IF NOT EXISTS propriete26 text,
  ADD COLUMN IF NOT EXISTS propriete27 text,
  ADD COLUMN IF NOT EXISTS propriete28 text,
  ADD COLUMN IF NOT EXISTS propriete29 text,
  ADD COLUMN IF NOT EXISTS propriete30 text,
  ADD COLUMN IF NOT EXISTS propriete31 text,
  ADD COLUMN IF NOT EXISTS propriete32 text,
  ADD COLUMN IF NOT EXISTS propriete33 text,
  ADD COLUMN IF NOT EXISTS propriete34 text,
  ADD COLUMN IF NOT EXISTS propriete35 text,
  ADD COLUMN IF NOT EXISTS propriete36 text,
  ADD COLUMN IF NOT EXISTS propriete37 text,
  ADD COLUMN IF NOT EXISTS propriete38 text,
  ADD COLUMN IF NOT EXISTS propriete39 text,
  ADD COLUMN IF NOT EXISTS propriete40 text,
  ADD COLUMN IF NOT EXISTS propriete41 text,
  ADD COLUMN IF NOT EXISTS propriete42 text,
  ADD COLUMN IF NOT EXISTS propriete43 text,
  ADD COLUMN IF NOT EXISTS propriete44 text,
  ADD COLUMN IF NOT EXISTS propriete45 text,
  ADD COLUMN IF NOT EXISTS propriete46 text,
  ADD COLUMN IF NOT EXISTS propriete47 text,
  ADD COLUMN IF NOT EXISTS propriete48 text,
  ADD COLUMN IF NOT EXISTS propriete49 text,
  ADD COLUMN IF NOT EXISTS propriete50 text,
  ADD COLUMN IF NOT EXISTS propriete51 text,
  ADD COLUMN IF NOT EXISTS propriete52 text,
  ADD COLUMN IF NOT EXISTS propriete53 text,
  ADD COLUMN IF NOT EXISTS propriete54 text,
  ADD COLUMN IF NOT EXISTS propriete55 text,
  ADD COLUMN IF NOT EXISTS propriete56 text,
  ADD COLUMN IF NOT EXISTS propriete57 text,
  ADD COLUMN IF NOT EXISTS propriete58 text,
  ADD COLUMN IF NOT EXISTS propriete59 text,
  ADD COLUMN IF NOT EXISTS propriete60 text;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS propriete1 text,
  ADD COLUMN IF NOT EXISTS propriete2 text,
  ADD COLUMN IF NOT EXISTS propriete3 text,
  ADD COLUMN IF NOT EXISTS propriete4 text,
  ADD COLUMN IF NOT EXISTS propriete5 text,
  ADD COLUMN IF NOT EXISTS propriete6 text,
  ADD COLUMN IF NOT EXISTS propriete7 text,
  ADD COLUMN IF NOT EXISTS propriete8 text,
  ADD COLUMN IF NOT EXISTS propriete9 text,
  ADD COLUMN IF NOT EXISTS propriete10 text,
  ADD COLUMN IF NOT EXISTS propriete11 text,
  ADD COLUMN IF NOT EXISTS propriete12 text,
  ADD COLUMN IF NOT EXISTS propriete13 text,
  ADD COLUMN IF NOT EXISTS propriete14 text,
  ADD COLUMN IF NOT EXISTS propriete15 text,
  ADD COLUMN IF NOT EXISTS propriete16 text,
  ADD COLUMN IF NOT EXISTS propriete17 text,
  ADD COLUMN IF NOT EXISTS propriete18 text,
  ADD COLUMN IF NOT EXISTS propriete19 text,
  ADD COLUMN IF NOT EXISTS propriete20 text,
  ADD COLUMN IF NOT EXISTS propriete21 text,
  ADD COLUMN IF NOT EXISTS propriete22 text,
  ADD COLUMN IF NOT EXISTS propriete23 text,
  ADD COLUMN IF NOT EXISTS propriete24 text,
  ADD COLUMN IF NOT EXISTS propriete25 text,
  ADD COLUMN IF NOT EXISTS propriete26 text,
  ADD COLUMN IF NOT EXISTS propriete27 text,
  ADD COLUMN IF NOT EXISTS propriete28 text,
  ADD COLUMN IF NOT EXISTS propriete29 text,
  ADD COLUMN IF NOT EXISTS propriete30 text,
  ADD COLUMN IF NOT EXISTS propriete31 text,
  ADD COLUMN IF NOT EXISTS propriete32 text,
  ADD COLUMN IF NOT EXISTS propriete33 text,
  ADD COLUMN IF NOT EXISTS propriete34 text,
  ADD COLUMN IF NOT EXISTS propriete35 text,
  ADD COLUMN IF NOT EXISTS propriete36 text,
  ADD COLUMN IF NOT EXISTS propriete37 text,
  ADD COLUMN IF NOT EXISTS propriete38 text,
  ADD COLUMN IF NOT EXISTS propriete39 text,
  ADD COLUMN IF NOT EXISTS propriete40 text;
-- Totals of a barcode entry kept by the base (t_ columns): the quantity scanned and the number of
-- codes already posted (MetierBarre.isCloture: an entry with posted codes is closed).
CREATE OR REPLACE FUNCTION barreent_totaux() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  UPDATE barreent SET t_qte = (SELECT COALESCE(sum(qte), 0) FROM barrecode WHERE no_barreent = barreent.no_barreent),
    t_n_codes_maj = (SELECT count(*) FROM barrecode WHERE no_barreent = barreent.no_barreent AND qtemaj <> 0)
  WHERE no_barreent IN (SELECT no_barreent FROM (SELECT NEW.no_barreent WHERE TG_OP <> 'DELETE' UNION SELECT OLD.no_barreent WHERE TG_OP <> 'INSERT') AS t(no_barreent));
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS barrecode_totaux ON barrecode;
CREATE TRIGGER barrecode_totaux AFTER INSERT OR UPDATE OR DELETE ON barrecode FOR EACH ROW EXECUTE FUNCTION barreent_totaux();
-- Date of the last change of the model data exchanged with the central server (MetierModele.Modele.Load),
-- and the date an article was created.
ALTER TABLE modele ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE saison ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE niveau1 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE niveau2 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE niveau3 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE niveau4 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE categorie1 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE categorie2 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE categorie3 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE categorie4 ADD COLUMN IF NOT EXISTS t_lastmaj timestamp DEFAULT now();
ALTER TABLE article ADD COLUMN IF NOT EXISTS t_dateinsert timestamp DEFAULT now();
-- A model's size/weight as MetierModele reads them: encombrement and poids whole numbers, volume
-- the three dimensions (length, width, height) as an integer array.
DO $$ BEGIN
  IF (SELECT data_type FROM information_schema.columns WHERE table_name = 'modele' AND column_name = 'volume') <> 'ARRAY' THEN
    ALTER TABLE modele ALTER COLUMN volume DROP DEFAULT;
    ALTER TABLE modele ALTER COLUMN volume TYPE integer[] USING NULL;
  END IF;
  IF (SELECT data_type FROM information_schema.columns WHERE table_name = 'modele' AND column_name = 'encombrement') <> 'integer' THEN
    ALTER TABLE modele ALTER COLUMN encombrement TYPE integer USING encombrement::integer;
  END IF;
  IF (SELECT data_type FROM information_schema.columns WHERE table_name = 'modele' AND column_name = 'poids') <> 'integer' THEN
    ALTER TABLE modele ALTER COLUMN poids TYPE integer USING poids::integer;
  END IF;
END $$;
-- Database purge (006 MetierSuppressionBASE, job N11).
-- A barcode batch put in quarantine by the purge is stamped then (t_lastmodif), so the purge
-- deletes it only a month after it was flagged.
CREATE OR REPLACE FUNCTION polaris_stamp_quarantaine() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF NEW.quarantaine IS DISTINCT FROM OLD.quarantaine AND NEW.t_lastmodif IS NOT DISTINCT FROM OLD.t_lastmodif THEN
    NEW.t_lastmodif := now();
  END IF;
  RETURN NEW;
END $$;
DROP TRIGGER IF EXISTS barreent_quarantaine ON barreent;
CREATE TRIGGER barreent_quarantaine BEFORE UPDATE OF quarantaine ON barreent FOR EACH ROW EXECUTE FUNCTION polaris_stamp_quarantaine();
-- A valuation holds only the prices entered (ValorisationKilometre: a null price is not applied).
ALTER TABLE valorisation ALTER COLUMN pa DROP DEFAULT, ALTER COLUMN pcf DROP DEFAULT,
  ALTER COLUMN pvht DROP DEFAULT, ALTER COLUMN pvttc DROP DEFAULT;
-- The sale screen's engine (stores outside, town; receipts sent by e-mail; model photos; voucher codes and currency of the payments)
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS exterieur boolean DEFAULT false;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS ville text;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS ticketmail integer DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_sequencephoto bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS transacid text;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS valeurdevise numeric;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS taux numeric;
-- Sales-history import (012 IVente through piu_Ventes MetierJourneeVente/MetierDebit): a day
-- filled by an import, whose sales may leave the stock as it is or not update the loyalty cards;
-- the ticket's tag (how the import finds a ticket already imported), software and the line's
-- promotional set.
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS stockfixe boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS majcarte boolean NOT NULL DEFAULT true;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS importation boolean NOT NULL DEFAULT false;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tag text;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS nomlogiciel text;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS typeensemble text;
CREATE INDEX IF NOT EXISTS ligvte_tag ON ligvte (tag);

-- Dialogs of the sale screen. Bank deposit of a sales day (FinJourneeNF525.RemiseEnBanque,
-- MetierJourneeVente.RemiseEnBanque): a deposit line is the amount of a kind of payment of a day,
-- moved onto a slip of a bank account.
ALTER TABLE remisebanque ADD COLUMN IF NOT EXISTS no_entvte bigint, ADD COLUMN IF NOT EXISTS no_reglement bigint,
  ADD COLUMN IF NOT EXISTS montant numeric NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS comptebanque (no_comptebanque bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE comptebanque ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS no_magasin bigint, ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();

-- Sale screen cards, customer orders, service messages
CREATE TABLE IF NOT EXISTS ttmessage (no_ttmessage bigint PRIMARY KEY);
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS typemessage integer NOT NULL DEFAULT 0;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS message text NOT NULL DEFAULT '';
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS sujet text NOT NULL DEFAULT '';
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS prioritaire boolean NOT NULL DEFAULT false;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS dateprevisionnel timestamp;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS etat integer NOT NULL DEFAULT 0;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS origine text;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS no_origine bigint;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS date_creation timestamp DEFAULT now();
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE ttmessage ADD COLUMN IF NOT EXISTS t_lastmodif timestamp DEFAULT now();
ALTER TABLE ts_params ADD COLUMN IF NOT EXISTS no_ttmessage bigint;
CREATE TABLE IF NOT EXISTS cp_carinforef (no_cp_carinforef bigint PRIMARY KEY DEFAULT nextval('polaris_no'));
ALTER TABLE cp_carinforef ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '';
ALTER TABLE cp_carinforef ADD COLUMN IF NOT EXISTS terminal_url text NOT NULL DEFAULT '';
ALTER TABLE cp_carinforef ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE cp_carte ADD COLUMN IF NOT EXISTS no_cp_carinforef bigint;
ALTER TABLE cp_param ADD COLUMN IF NOT EXISTS donnerutilisateur boolean NOT NULL DEFAULT false;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS date_validite timestamp;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_membre bigint;
ALTER TABLE si_ligcdecli ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint;
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS no_si_ligcdecli bigint;
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS no_libtaille bigint;
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS qte integer NOT NULL DEFAULT 0;
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS qte_livree integer NOT NULL DEFAULT 0;
ALTER TABLE si_detcdecli ADD COLUMN IF NOT EXISTS pvttc numeric(15,4) NOT NULL DEFAULT 0;

-- Customer import (IClient): the password of the customer's web account
ALTER TABLE membre ADD COLUMN IF NOT EXISTS motdepasse text;

-- Touch keypads of the sale screen (015 OVentesNF525: ParamVente_ChangementDeClavier reads a
-- keypad by number, CommandeCaisse v/h/vh by label; donnees holds GestionVte.Tactile.ToucheTactilesXML).
CREATE TABLE IF NOT EXISTS clavierstactile (no_clavierstactile bigint PRIMARY KEY);
ALTER TABLE clavierstactile ADD COLUMN IF NOT EXISTS libelle text NOT NULL DEFAULT '';
ALTER TABLE clavierstactile ADD COLUMN IF NOT EXISTS donnees text NOT NULL DEFAULT '';

-- Reservations of the sale screen (GestionVteBis.Reservation.ListeReservation): a customer's
-- entry of kind CSTEnt_TypeEntree (1 = reservation) holding the articles kept aside in a parked
-- debit (no_ligvte), its amounts, and whether it was taken back.
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS ent_typeentree integer NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_ligvte bigint;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS date_cde timestamp;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS mtres numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS mtresttc numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS mtresht numeric(15,4) NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS ent_associationinterneformulaire text NOT NULL DEFAULT '';
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS reprise boolean NOT NULL DEFAULT false;

-- The stock counters of article, kept by the base with the meaning the SQL of
-- MetierModele.CalCulVieProduit gives them. Flows move with the validated rows written (a row
-- deleted is history purged: the stock keeps what it did): qlv and stock by the quantities
-- delivered of validated receptions (entmvt maj 2, flag_type <= 255 but the price and label changes
-- 128..254, whose quantity is the stock they reprice, detmvt.qt_liv; the stock alone by the central
-- stock corrections, 270, booked as the difference to the central stock); qrc (+stock)
-- by transfers received, qrd (-stock) by transfers sent, qvt (-stock) by sales through a movement
-- (mvtmagasin maj 2, typeent 128, 64, 192, mvtdet.qt_mvt); qvt (-stock) by the finished sale lines
-- of a day whose stock is not fixed (detvte, linked to the store's article by its barcode, maj 2
-- once applied). The outstanding quantities are those of the rows at each change of an article:
-- qtrarep transfers to receive here (typeent 128, maj 1), qtraem sent from here and not received,
-- qcim internal orders here (typeent 32, maj 2), qcip asked of here, cde supplier orders (entcde
-- maj 2 not cancelled, what is still open of each detail, qt_cde - qt_liv - qt_ann, an over-delivery
-- counting 0; detcde.qt_liv moves with the reception details that point to it).
CREATE OR REPLACE FUNCTION article_flux(p_article bigint, p_stock integer, p_qlv integer, p_qrc integer, p_qrd integer, p_qvt integer) RETURNS void LANGUAGE sql AS $$
  UPDATE article SET stock = COALESCE(stock, 0) + p_stock, qlv = COALESCE(qlv, 0) + p_qlv, qrc = COALESCE(qrc, 0) + p_qrc,
    qrd = COALESCE(qrd, 0) + p_qrd, qvt = COALESCE(qvt, 0) + p_qvt WHERE no_article = p_article $$;
-- The articles of the colour and size of p_article in the stores given are read again (their
-- outstanding quantities recomputed by article_encours).
CREATE OR REPLACE FUNCTION article_touche(p_article bigint, p_magasins bigint[]) RETURNS void LANGUAGE sql AS $$
  UPDATE article AS a SET cde = a.cde FROM article AS x
  WHERE x.no_article = p_article AND a.no_critmod = x.no_critmod AND a.no_libtaille = x.no_libtaille AND a.no_magasin = ANY(p_magasins) $$;
CREATE OR REPLACE FUNCTION article_encours() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  SELECT COALESCE(sum(d.qt_cde - d.qt_a - d.qt_mvtcde) FILTER (WHERE e.typeent = 128 AND e.maj = 1 AND e.no_magasin = NEW.no_magasin AND d.no_article = NEW.no_article), 0),
         COALESCE(sum(d.qt_cde - d.qt_a - d.qt_mvtcde) FILTER (WHERE e.typeent = 128 AND e.maj = 1 AND e.no_magasinlien = NEW.no_magasin), 0),
         COALESCE(sum(d.qt_cde - d.qt_a - d.qt_mvtcde) FILTER (WHERE e.typeent = 32 AND e.maj = 2 AND e.no_magasin = NEW.no_magasin AND d.no_article = NEW.no_article), 0),
         COALESCE(sum(d.qt_cde - d.qt_a - d.qt_mvtcde) FILTER (WHERE e.typeent = 32 AND e.maj = 2 AND e.no_magasinlien = NEW.no_magasin), 0)
    INTO NEW.qtrarep, NEW.qtraem, NEW.qcim, NEW.qcip
    FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS e USING(no_mvtmagasin) JOIN article AS aa ON aa.no_article = d.no_article
    WHERE aa.no_critmod = NEW.no_critmod AND aa.no_libtaille = NEW.no_libtaille AND d.qt_cde - d.qt_a - d.qt_mvtcde > 0;
  NEW.cde := COALESCE((SELECT sum(GREATEST(d.qt_cde - d.qt_liv - d.qt_ann, 0)) FROM detcde AS d JOIN ligcde AS l USING(no_ligcde) JOIN entcde AS e USING(no_entcde)
    WHERE d.no_article = NEW.no_article AND e.no_magasin = NEW.no_magasin AND e.maj = 2 AND e.annulation = false), 0);
  RETURN NEW;
END $$;
DROP TRIGGER IF EXISTS article_encours ON article;
CREATE TRIGGER article_encours BEFORE UPDATE ON article FOR EACH ROW EXECUTE FUNCTION article_encours();
-- Receptions: a detail moves the stock, qlv (not a central correction, 270) and the quantity
-- delivered of the order detail it receives (detcde.qt_liv, so cde).
CREATE OR REPLACE FUNCTION detmvt_flux(p_article bigint, p_detcde bigint, p_qte integer, p_flag integer) RETURNS void LANGUAGE sql AS $$
  SELECT article_flux(p_article, p_qte, CASE WHEN p_flag <= 255 THEN p_qte ELSE 0 END, 0, 0, 0);
  UPDATE detcde SET qt_liv = qt_liv + p_qte WHERE no_detcde = p_detcde $$;
CREATE OR REPLACE FUNCTION detmvt_stock() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF TG_OP = 'UPDATE' THEN
    PERFORM detmvt_flux(OLD.no_article, OLD.no_detcde, -OLD.qt_liv, e.flag_type) FROM ligmvt l JOIN entmvt e USING(no_entmvt) WHERE l.no_ligmvt = OLD.no_ligmvt AND e.maj = 2 AND (e.flag_type < 128 OR e.flag_type IN (255, 270));
  END IF;
  PERFORM detmvt_flux(NEW.no_article, NEW.no_detcde, NEW.qt_liv, e.flag_type) FROM ligmvt l JOIN entmvt e USING(no_entmvt) WHERE l.no_ligmvt = NEW.no_ligmvt AND e.maj = 2 AND (e.flag_type < 128 OR e.flag_type IN (255, 270));
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS detmvt_stock ON detmvt;
CREATE TRIGGER detmvt_stock AFTER INSERT OR UPDATE OF qt_liv, no_article, no_ligmvt, no_detcde ON detmvt FOR EACH ROW EXECUTE FUNCTION detmvt_stock();
CREATE OR REPLACE FUNCTION entmvt_stock() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE s integer := (CASE WHEN NEW.maj = 2 AND (NEW.flag_type < 128 OR NEW.flag_type IN (255, 270)) THEN 1 ELSE 0 END) - (CASE WHEN OLD.maj = 2 AND (OLD.flag_type < 128 OR OLD.flag_type IN (255, 270)) THEN 1 ELSE 0 END);
BEGIN
  IF s <> 0 THEN
    PERFORM detmvt_flux(d.no_article, d.no_detcde, s * d.qt_liv, CASE s WHEN 1 THEN NEW.flag_type ELSE OLD.flag_type END) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = NEW.no_entmvt;
  END IF;
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS entmvt_stock ON entmvt;
CREATE TRIGGER entmvt_stock AFTER UPDATE OF maj, flag_type ON entmvt FOR EACH ROW EXECUTE FUNCTION entmvt_stock();
-- Store movements: the flows of a validated row (s = 1 applied, -1 taken back), then the
-- outstanding quantities of the colour and size in both stores.
CREATE OR REPLACE FUNCTION mvtdet_flux(p_article bigint, p_qte integer, p_typeent integer, p_maj integer, s integer) RETURNS void LANGUAGE sql AS $$
  SELECT article_flux(p_article, s * CASE p_typeent WHEN 128 THEN p_qte ELSE -p_qte END, 0,
    CASE p_typeent WHEN 128 THEN s * p_qte ELSE 0 END, CASE p_typeent WHEN 64 THEN s * p_qte ELSE 0 END, CASE p_typeent WHEN 192 THEN s * p_qte ELSE 0 END)
  WHERE p_maj = 2 AND p_typeent IN (64, 128, 192) $$;
CREATE OR REPLACE FUNCTION mvtdet_stock() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE e record;
BEGIN
  IF TG_OP = 'UPDATE' THEN
    SELECT m.typeent, m.maj INTO e FROM mvtlig l JOIN mvtmagasin m USING(no_mvtmagasin) WHERE l.no_mvtlig = OLD.no_mvtlig;
    PERFORM mvtdet_flux(OLD.no_article, OLD.qt_mvt, e.typeent, e.maj, -1);
  END IF;
  IF TG_OP <> 'DELETE' THEN
    SELECT m.typeent, m.maj, m.no_magasin, m.no_magasinlien INTO e FROM mvtlig l JOIN mvtmagasin m USING(no_mvtmagasin) WHERE l.no_mvtlig = NEW.no_mvtlig;
    PERFORM mvtdet_flux(NEW.no_article, NEW.qt_mvt, e.typeent, e.maj, 1);
    PERFORM article_touche(NEW.no_article, ARRAY[e.no_magasin, e.no_magasinlien]);
  ELSE
    SELECT m.no_magasin, m.no_magasinlien INTO e FROM mvtlig l JOIN mvtmagasin m USING(no_mvtmagasin) WHERE l.no_mvtlig = OLD.no_mvtlig;
    PERFORM article_touche(OLD.no_article, ARRAY[e.no_magasin, e.no_magasinlien]);
  END IF;
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS mvtdet_stock ON mvtdet;
CREATE TRIGGER mvtdet_stock AFTER INSERT OR DELETE OR UPDATE OF qt_mvt, qt_cde, qt_a, qt_mvtcde, no_article, no_mvtlig ON mvtdet FOR EACH ROW EXECUTE FUNCTION mvtdet_stock();
CREATE OR REPLACE FUNCTION mvtmagasin_stock() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  PERFORM mvtdet_flux(d.no_article, d.qt_mvt, OLD.typeent, OLD.maj, -1), mvtdet_flux(d.no_article, d.qt_mvt, NEW.typeent, NEW.maj, 1),
    article_touche(d.no_article, ARRAY[NEW.no_magasin, NEW.no_magasinlien, OLD.no_magasinlien])
    FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = NEW.no_mvtmagasin;
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS mvtmagasin_stock ON mvtmagasin;
CREATE TRIGGER mvtmagasin_stock AFTER UPDATE OF maj, typeent, no_magasinlien ON mvtmagasin FOR EACH ROW
  WHEN (OLD.maj IS DISTINCT FROM NEW.maj OR OLD.typeent IS DISTINCT FROM NEW.typeent OR OLD.no_magasinlien IS DISTINCT FROM NEW.no_magasinlien) EXECUTE FUNCTION mvtmagasin_stock();
-- Totals of a store movement kept by the base (t_qt_ columns; a slip with some left, t_qt_cde -
-- t_qt_mvtcde - t_qt_a > 0, stays pending in MetierMvt.ImportationTransfertAJourX): a line sums
-- its details, a movement its lines.
CREATE OR REPLACE FUNCTION mvtdet_totaux() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  UPDATE mvtlig SET (t_qt_cde, t_qt_mvtcde, t_qt_a, t_qt_mvt) = (SELECT COALESCE(sum(qt_cde), 0), COALESCE(sum(qt_mvtcde), 0), COALESCE(sum(qt_a), 0), COALESCE(sum(qt_mvt), 0)
    FROM mvtdet WHERE no_mvtlig = mvtlig.no_mvtlig)
  WHERE no_mvtlig IN (NEW.no_mvtlig, OLD.no_mvtlig);
  UPDATE mvtmagasin SET (t_qt_cde, t_qt_mvtcde, t_qt_a, t_qt_mvt) = (SELECT COALESCE(sum(t_qt_cde), 0), COALESCE(sum(t_qt_mvtcde), 0), COALESCE(sum(t_qt_a), 0), COALESCE(sum(t_qt_mvt), 0)
    FROM mvtlig WHERE no_mvtmagasin = mvtmagasin.no_mvtmagasin)
  WHERE no_mvtmagasin IN (SELECT no_mvtmagasin FROM mvtlig WHERE no_mvtlig IN (NEW.no_mvtlig, OLD.no_mvtlig));
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS mvtdet_totaux ON mvtdet;
CREATE TRIGGER mvtdet_totaux AFTER INSERT OR DELETE OR UPDATE OF qt_cde, qt_mvtcde, qt_a, qt_mvt, no_mvtlig ON mvtdet FOR EACH ROW EXECUTE FUNCTION mvtdet_totaux();
-- Supplier orders.
CREATE OR REPLACE FUNCTION detcde_encours() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF TG_OP <> 'INSERT' THEN UPDATE article SET cde = cde WHERE no_article = OLD.no_article; END IF;
  IF TG_OP <> 'DELETE' THEN UPDATE article SET cde = cde WHERE no_article = NEW.no_article; END IF;
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS detcde_encours ON detcde;
CREATE TRIGGER detcde_encours AFTER INSERT OR DELETE OR UPDATE OF qt_cde, qt_liv, qt_ann, no_article ON detcde FOR EACH ROW EXECUTE FUNCTION detcde_encours();
CREATE OR REPLACE FUNCTION entcde_encours() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  UPDATE article SET cde = cde WHERE no_article IN (SELECT d.no_article FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = NEW.no_entcde);
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS entcde_encours ON entcde;
CREATE TRIGGER entcde_encours AFTER UPDATE OF maj, no_magasin ON entcde FOR EACH ROW EXECUTE FUNCTION entcde_encours();
-- Sales: a line of a finished ticket (not parked) of a day whose stock is not fixed; the line
-- takes the store's article of its barcode (made when the store has none, as a sale import does).
CREATE OR REPLACE FUNCTION detvte_stock() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE v record; t record;
BEGIN
  IF TG_OP = 'UPDATE' AND OLD.maj = 2 AND OLD.no_article IS NOT NULL THEN
    PERFORM article_flux(OLD.no_article, OLD.qt_vte, 0, 0, 0, -OLD.qt_vte);
    NEW.maj := 0;
  END IF;
  SELECT e.no_magasin, COALESCE(e.stockfixe, false) OR COALESCE(l.enattente, false) AS reste INTO v
    FROM ligvte AS l JOIN entvte AS e USING(no_entvte) WHERE l.no_ligvte = NEW.no_ligvte;
  IF v.no_magasin IS NULL OR v.reste THEN RETURN NEW; END IF;
  IF NEW.no_article IS NULL THEN
    SELECT cc.no_critmod, cc.no_libtaille INTO t FROM code AS c JOIN critcode AS cc USING(no_code) WHERE c.code = NEW.code ORDER BY cc.no_critcode LIMIT 1;
    IF t.no_critmod IS NOT NULL THEN
      NEW.no_article := (SELECT no_article FROM article WHERE no_critmod = t.no_critmod AND no_libtaille = t.no_libtaille AND no_magasin = v.no_magasin AND quarantaine = 0 ORDER BY no_article LIMIT 1);
      IF NEW.no_article IS NULL THEN
        INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, stock, quarantaine)
          VALUES (nextval('polaris_no'), t.no_critmod, t.no_libtaille, v.no_magasin, 0, 0) RETURNING no_article INTO NEW.no_article;
      END IF;
    END IF;
  END IF;
  IF NEW.no_article IS NOT NULL THEN
    PERFORM article_flux(NEW.no_article, -NEW.qt_vte, 0, 0, 0, NEW.qt_vte);
    NEW.maj := 2;
  END IF;
  RETURN NEW;
END $$;
DROP TRIGGER IF EXISTS detvte_stock ON detvte;
CREATE TRIGGER detvte_stock BEFORE INSERT OR UPDATE OF no_article, qt_vte ON detvte FOR EACH ROW EXECUTE FUNCTION detvte_stock();
-- the sale prices of article, applied by the base as the replication server applies a closed
-- document (MetierEntrer.Cloture sends only entmvt.maj 2; a detail writes pva/pvaht on a new article
-- only): once validated, a reception (flag_type < 63), a price change (128, 129, 131, 132: those
-- that MetierEntrer.Cloture writes for the other sizes in stock) or a stock entry (256, 288: the
-- price documents of the imports) gives each article of its details the detail's pv / pvht when
-- not 0, unless it is a cancellation or says not to (majpv false: ValorisationKilometre).
CREATE OR REPLACE FUNCTION entmvt_prix() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  UPDATE article AS a SET pva = CASE WHEN d.pv <> 0 THEN d.pv ELSE a.pva END, pvaht = CASE WHEN d.pvht <> 0 THEN d.pvht ELSE a.pvaht END
    FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = NEW.no_entmvt AND a.no_article = d.no_article AND (d.pv <> 0 OR d.pvht <> 0);
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS entmvt_prix ON entmvt;
CREATE TRIGGER entmvt_prix AFTER UPDATE OF maj ON entmvt FOR EACH ROW
  WHEN (NEW.maj = 2 AND OLD.maj IS DISTINCT FROM 2 AND NOT COALESCE(NEW.annulation, false) AND COALESCE(NEW.majpv, true)
    AND (NEW.flag_type < 63 OR NEW.flag_type IN (128, 129, 131, 132, 256, 288)))
  EXECUTE FUNCTION entmvt_prix();
-- Reference code and level of a classification kept by the base (MetierClassification reads them:
-- the codes from the root down with no separator, as GetClassificationCodeRef builds it; the level
-- from 0 at the root); a change of a node's code or parent is carried down to its children.
CREATE OR REPLACE FUNCTION classification_coderef() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  SELECT COALESCE(p.t_coderef, '') || COALESCE(NEW.code, ''), COALESCE(p.t_niveau + 1, 0) INTO NEW.t_coderef, NEW.t_niveau
    FROM (SELECT 1) AS x LEFT JOIN classification AS p ON p.no_classification = NEW.no_classificationlien;
  RETURN NEW;
END $$;
DROP TRIGGER IF EXISTS classification_coderef ON classification;
CREATE TRIGGER classification_coderef BEFORE INSERT OR UPDATE ON classification FOR EACH ROW EXECUTE FUNCTION classification_coderef();
CREATE OR REPLACE FUNCTION classification_enfants() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  UPDATE classification SET t_coderef = t_coderef WHERE no_classificationlien = NEW.no_classification;
  RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS classification_enfants ON classification;
CREATE TRIGGER classification_enfants AFTER UPDATE ON classification FOR EACH ROW
  WHEN (NEW.t_coderef IS DISTINCT FROM OLD.t_coderef OR NEW.t_niveau IS DISTINCT FROM OLD.t_niveau) EXECUTE FUNCTION classification_enfants();
-- The entries of the parked debits with their seller (015 OVentesNF525._DebitEnAttenteVendeur, the
-- till's key "c:N" counts them per seller): one a line (detvte) of a debit parked with F9 (ligvte.enattente)
-- on a day of today (the till's open day: PluginVentes opens today's).
CREATE OR REPLACE VIEW ent_vte AS
  SELECT d.no_detvte AS no_ent_vte, d.no_vendeur, l.n_debit AS no_debit, NULL::text AS email_client, NULL::text AS codebarres_avoir
    FROM ligvte AS l JOIN detvte AS d USING (no_ligvte) JOIN entvte AS e USING (no_entvte) WHERE COALESCE(l.enattente, false) AND l.quarantaine = 0 AND e.date_vte::date = CURRENT_DATE;
