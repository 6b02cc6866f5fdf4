-- Schema of the program's database (PostgreSQL): every table, view and function a job reads or writes.
-- Keys are bigint numbers allotted in steps of 16384; 16384 is a default row.

CREATE SEQUENCE IF NOT EXISTS polaris_no START WITH 32768 INCREMENT BY 16384;

-- ---------------------------------------------------------------------------------------------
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

-- ---------------------------------------------------------------------------------------------
-- Accounting export (010_valsaNo TacheCompta and its journals). Shared tables are created if
-- absent and given the columns these jobs read (other parts add theirs the same way).
-- ---------------------------------------------------------------------------------------------

-- array_accum(x): the values of the group gathered in an array (the code's aggregate).
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (
    SFUNC = array_append,
    STYPE = anycompatiblearray,
    INITCOND = '{}'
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
-- 006_norteRo
-- Tables, views and functions read and written by part 006_norteRo (jobs N1-N38); 16384 is each table's default row.

-- Countries, postcodes, currencies and taxes
CREATE TABLE IF NOT EXISTS pays (
  no_pays bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  codeiso text,
  indicatif text,
  pays text,
  province text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  ue boolean DEFAULT false
);
CREATE TABLE IF NOT EXISTS code_postal (
  no_code_postal bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_poste text,
  lat double precision DEFAULT 0,
  lng double precision DEFAULT 0,
  no_pays bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  ville text
);
CREATE TABLE IF NOT EXISTS monnaies (
  no_monnaies bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_int text,
  code_int_a text,
  nom text,
  parite numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  symbole text,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS groupe_taxe (
  no_groupe_taxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS taxe (
  no_taxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_groupe_taxe bigint,
  no_pays bigint,
  ordre integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tauxtaxe (
  no_tauxtaxe bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_debut timestamp,
  date_fin timestamp,
  no_taxe bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  taux numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS adresses (
  no_adresses bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  code_postal text,
  fax text,
  libelle text,
  mail text,
  memo text,
  no_pays bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  raisonsociale text,
  t_lastmodif timestamp DEFAULT now(),
  tel1 text,
  tel2 text,
  typeadresse integer DEFAULT 0,
  ville text
);

-- Companies, stores, users and salespeople
CREATE TABLE IF NOT EXISTS societe (
  no_societe bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  capitalsocial numeric DEFAULT 0,
  code_naf text,
  code_postal text,
  codefsoc text,
  date_exercice timestamp,
  fact_lib text,
  fax text,
  formejuridique text,
  mail1 text,
  no_monnaies bigint,
  no_pays bigint,
  no_rev_entite bigint,
  no_sequencephoto bigint,
  nom text,
  ordrecheque text,
  quarantaine integer NOT NULL DEFAULT 0,
  rcs text,
  rm text,
  siret text,
  t_lastmodif timestamp DEFAULT now(),
  tel1 text,
  tel2 text,
  tva_intra text,
  ville text,
  villedugreffe text,
  web1 text
);
CREATE TABLE IF NOT EXISTS rev_entite (
  no_rev_entite bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  code_naf text,
  code_poste text,
  no_pays bigint,
  no_societe bigint,
  nom text,
  pays text,
  quarantaine integer NOT NULL DEFAULT 0,
  raisonsociale text,
  rcs text,
  siret text,
  t_lastmodif timestamp DEFAULT now(),
  tva_intra text,
  ville text
);
CREATE TABLE IF NOT EXISTS magasin (
  no_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  attrs integer DEFAULT 0,
  code_depot bigint,
  code_magasin smallint DEFAULT 0,
  code_postal text,
  codefederal text,
  codeprovinciale text,
  dimanche_hd text,
  dimanche_hf text,
  enpvht boolean DEFAULT false,
  exterieur boolean DEFAULT false,
  fact_lib text,
  fax text,
  iscanada boolean DEFAULT false,
  jeudi_hd text,
  jeudi_hf text,
  jourouverture integer DEFAULT 0,
  latitude text,
  longitude text,
  lundi_hd text,
  lundi_hf text,
  mail1 text,
  mardi_hd text,
  mardi_hf text,
  mercredi_hd text,
  mercredi_hf text,
  no_double_monnaie bigint,
  no_monnaies bigint,
  no_pays bigint,
  no_rev_entite bigint,
  no_societe bigint,
  nom text,
  ordermagasin smallint DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  samedi_hd text,
  samedi_hf text,
  siret text,
  situationgeo integer DEFAULT 0,
  t_lastmaj timestamp,
  t_lastmodif timestamp DEFAULT now(),
  t_nomsociete text,
  t_symbole text,
  taille integer DEFAULT 0,
  tel1 text,
  tel2 text,
  tel3 text,
  vendredi_hd text,
  vendredi_hf text,
  ville text,
  web1 text
);
CREATE TABLE IF NOT EXISTS magasinphoto (
  no_magasinphoto bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_magasin bigint,
  no_sequencephoto bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_magasin (
  no_si_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_magasin bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS params_magasin (
  no_params_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_magasin bigint,
  params_key text,
  params_value text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS profil (
  no_profil bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  nom text NOT NULL DEFAULT '',
  no_magasin bigint,
  no_rev_user bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS vendeur (
  no_vendeur bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_vendeur integer DEFAULT 0,
  no_code bigint,
  no_magasin bigint,
  nom text,
  prenom text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Suppliers, brands and referencing
CREATE TABLE IF NOT EXISTS fournisseur (
  no_fournisseur bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  affiliation boolean DEFAULT false,
  bon_cde_def_uid text,
  code_client text,
  code_compta text,
  code_postal text,
  coef_pa numeric DEFAULT 0,
  fax text,
  franco numeric DEFAULT 0,
  gdefecteux integer DEFAULT 0,
  gdefectueux integer DEFAULT 0,
  gln text,
  mail_sc text,
  mail_sl text,
  mail_su text,
  mult numeric DEFAULT 0,
  no_marque bigint,
  no_pays bigint,
  nom text,
  paiment_lib text,
  pazero boolean DEFAULT false,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  siret text,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text,
  tel1 text,
  tel2 text,
  ville text
);
CREATE TABLE IF NOT EXISTS contactfournisseur (
  no_contactfournisseur bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  code_postal text,
  fax text,
  mail1 text,
  mail2 text,
  no_marque bigint,
  no_pays bigint,
  nom text,
  prenom text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tel1 text,
  tel2 text,
  tel3 text,
  ville text
);
CREATE TABLE IF NOT EXISTS marque (
  no_marque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  code_postal text,
  fax text,
  mail_sc text,
  mail_sl text,
  mail_su text,
  no_fournisseur bigint,
  no_pays bigint,
  nom text,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text,
  tel1 text,
  tel2 text,
  ville text
);
CREATE TABLE IF NOT EXISTS contactmarque (
  no_contactmarque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  adresse1 text,
  adresse2 text,
  adresse3 text,
  code_postal text,
  fax text,
  mail1 text,
  mail2 text,
  no_pays bigint,
  nom text,
  prenom text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tel1 text,
  tel2 text,
  tel3 text,
  ville text
);
CREATE TABLE IF NOT EXISTS lienfourmarque (
  no_lienfourmarque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_fournisseur bigint,
  no_marque bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_marque (
  no_si_marque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_marque bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS param_referencier (
  no_param_referencier bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  donneexml text,
  libelle text,
  no_fournisseur bigint,
  no_mappage_referencier bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS ref_mapping (
  no_ref_mapping bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_mapping text,
  no_param_referencier bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  typemapping integer DEFAULT 0
);

-- Product structure
CREATE TABLE IF NOT EXISTS collection (
  no_collection bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  analysedatedebut timestamp,
  analysedatefin timestamp,
  date_debut timestamp,
  libelle text,
  no_saison bigint,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS saison (
  no_saison bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_collection bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS niveau1 (
  no_niveau1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS niveau2 (
  no_niveau2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS niveau3 (
  no_niveau3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS niveau4 (
  no_niveau4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS si_niveau1 (
  no_si_niveau1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_couleur text,
  description text,
  generic_name text,
  libelle text,
  no_niveau1 bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_niveau2 (
  no_si_niveau2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_couleur text,
  description text,
  generic_name text,
  libelle text,
  no_niveau2 bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_niveau3 (
  no_si_niveau3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_couleur text,
  description text,
  generic_name text,
  libelle text,
  no_niveau3 bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_niveau4 (
  no_si_niveau4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_couleur text,
  description text,
  generic_name text,
  libelle text,
  no_niveau4 bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS categorie1 (
  no_categorie1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annee integer DEFAULT 0,
  libelle text,
  no_etiquette bigint,
  no_gamme_prix bigint,
  no_gramme_prix bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_saison bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS categorie2 (
  no_categorie2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annee integer DEFAULT 0,
  libelle text,
  no_etiquette bigint,
  no_gamme_prix bigint,
  no_gramme_prix bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_saison bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS categorie3 (
  no_categorie3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annee integer DEFAULT 0,
  libelle text,
  no_etiquette bigint,
  no_gamme_prix bigint,
  no_gramme_prix bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_saison bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS categorie4 (
  no_categorie4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annee integer DEFAULT 0,
  libelle text,
  no_etiquette bigint,
  no_gamme_prix bigint,
  no_gramme_prix bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_saison bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_categorie1 (
  no_si_categorie1 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_categorie1 bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_categorie2 (
  no_si_categorie2 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_categorie2 bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_categorie3 (
  no_si_categorie3 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_categorie3 bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_categorie4 (
  no_si_categorie4 bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_categorie4 bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS classification (
  no_classification bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  hscode text,
  libelle text,
  libellecourt text,
  no_classificationlien bigint,
  no_etiquette bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_saison bigint,
  options text,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_coderef text,
  t_lastmodif timestamp DEFAULT now(),
  t_niveau integer DEFAULT 0,
  tag text,
  tagmeta text,
  terminal boolean DEFAULT false,
  use integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS si_classification (
  no_si_classification bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_classification bigint,
  no_sequencephoto bigint,
  no_si_site bigint,
  ordre integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  smart_url text,
  summary text,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS sous_famille (
  no_sous_famille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_rfs text,
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS groupetheme (
  no_groupetheme bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS theme (
  no_theme bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_groupetheme bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS si_theme (
  no_si_theme bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  libelle text,
  no_sequencephoto bigint,
  no_si_site bigint,
  no_theme bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS thememodele (
  no_thememodele bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_theme bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS etiquette (
  no_etiquette bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  debut_edition double precision DEFAULT 0,
  decalage double precision DEFAULT 0,
  defaultpaper text,
  defaultprinter text,
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  reduction double precision DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  typeetiquette integer DEFAULT 0,
  xml_def text
);
CREATE TABLE IF NOT EXISTS sequencephoto (
  no_sequencephoto bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Size, quantity and pack grids
CREATE TABLE IF NOT EXISTS grille_taille (
  no_grille_taille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  groupeclassification text,
  libelle text,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text,
  use integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS libtaille (
  no_libtaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_grille_taille bigint,
  ordre integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text
);
CREATE TABLE IF NOT EXISTS ref_taille (
  no_ref_taille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_grille text,
  code_taille text,
  libtaille text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS grille_qte (
  no_grille_qte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS liste_grille_qte (
  no_liste_grille_qte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_grille_qte bigint,
  ordre integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS colisgrille (
  no_colisgrille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  colors text,
  libelle text,
  no_grille_taille bigint,
  no_marque bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS colistaille (
  no_colistaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  codetaille text,
  libtaille text,
  no_colisgrille bigint,
  ordre integer DEFAULT 0,
  piece integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Models, colours, articles and barcodes
CREATE TABLE IF NOT EXISTS modele (
  no_modele bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_modele text,
  codedouane text,
  coderef integer DEFAULT 0,
  decalage integer DEFAULT 0,
  ecotaxeht numeric DEFAULT 0,
  encombrement numeric DEFAULT 0,
  flag integer DEFAULT 0,
  garantiedure integer DEFAULT 0,
  garantielegale integer DEFAULT 0,
  libelle text,
  no_categorie1 bigint,
  no_categorie2 bigint,
  no_categorie3 bigint,
  no_categorie4 bigint,
  no_classification bigint,
  no_etiquette bigint,
  no_grille_taille bigint,
  no_groupe_taxe bigint,
  no_marque bigint,
  no_pays bigint,
  no_sous_famille bigint,
  pm boolean DEFAULT false,
  poids numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tailleenachat integer DEFAULT 0,
  tailleenvente integer DEFAULT 0,
  unite integer DEFAULT 0,
  volume numeric DEFAULT 0,
  zonage integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS critmod (
  no_critmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  coderef integer DEFAULT 0,
  derniere_date_liv timestamp,
  libelle text,
  no_colisgrille bigint,
  no_collection bigint,
  no_modele bigint,
  no_niveau1 bigint,
  no_niveau2 bigint,
  no_niveau3 bigint,
  no_niveau4 bigint,
  no_saison bigint,
  no_sequencephoto bigint,
  pm boolean DEFAULT false,
  premiere_date_liv timestamp,
  quarantaine integer NOT NULL DEFAULT 0,
  t_dispo boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  t_n_artavecstockmin integer DEFAULT 0,
  t_n_artenalerte integer DEFAULT 0,
  t_n_artencde integer DEFAULT 0,
  t_n_artenstock integer DEFAULT 0,
  t_updaterecherche timestamp,
  tag text,
  vrac boolean DEFAULT false,
  zonage integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS article (
  no_article bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  cde integer DEFAULT 0,
  derniere_date_vte timestamp,
  no_critmod bigint,
  no_dispotaille bigint,
  no_libtaille bigint,
  no_magasin bigint,
  no_prelevement bigint,
  p1 numeric DEFAULT 0,
  p2 numeric DEFAULT 0,
  p3 numeric DEFAULT 0,
  p4 numeric DEFAULT 0,
  p5 numeric DEFAULT 0,
  p6 numeric DEFAULT 0,
  pa numeric DEFAULT 0,
  pa_hc numeric DEFAULT 0,
  pamp numeric DEFAULT 0,
  premiere_date_vte timestamp,
  pva numeric DEFAULT 0,
  pvaht numeric DEFAULT 0,
  pvb numeric DEFAULT 0,
  pvc numeric DEFAULT 0,
  pvd numeric DEFAULT 0,
  pve numeric DEFAULT 0,
  pvf numeric DEFAULT 0,
  qcde integer DEFAULT 0,
  qcim integer DEFAULT 0,
  qcip integer DEFAULT 0,
  qloc integer DEFAULT 0,
  qlv integer DEFAULT 0,
  qrc integer DEFAULT 0,
  qrd integer DEFAULT 0,
  qret integer DEFAULT 0,
  qrev integer DEFAULT 0,
  qsm integer DEFAULT 0,
  qtraem integer DEFAULT 0,
  qtrarep integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  qvs integer DEFAULT 0,
  qvt integer DEFAULT 0,
  std integer DEFAULT 0,
  stock integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS code (
  no_code bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  iteration_peremption integer DEFAULT 0,
  no_libtaille bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  type integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS critcode (
  no_critcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_code bigint,
  no_critmod bigint,
  no_dispotaille bigint,
  no_libtaille bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS codemag (
  no_codemag bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_prelevement bigint,
  pva numeric DEFAULT 0,
  pvaht numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS dispotaille (
  no_dispotaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  coderef integer DEFAULT 0,
  date_dispo timestamp,
  date_dispopack timestamp,
  date_mep timestamp,
  dispo integer DEFAULT 0,
  dispopack integer DEFAULT 0,
  libellefour text,
  no_critmod bigint,
  no_libtaille bigint,
  no_modele bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  stockfourn integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  vractaille boolean DEFAULT false,
  zonage integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS libelleproduit (
  no_libelleproduit bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tailleenachat integer DEFAULT 0,
  tailleenvente integer DEFAULT 0,
  unite integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS maxtable (
  max_no_interne bigint,
  nomtable text PRIMARY KEY
);
CREATE TABLE IF NOT EXISTS mappage (
  nomtable text,
  rno_interne bigint,
  vno_interne bigint
);
CREATE TABLE IF NOT EXISTS tabledouble (
  no_tabledouble bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_tablefusion bigint,
  nomtable text,
  quarantaine integer NOT NULL DEFAULT 0,
  refkey text,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tmpmodele (
  no_tmpmodele bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  dateinsert timestamp,
  datemodification timestamp,
  groupinsert text,
  no_critmod bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tableprepare (
  no_tableprepare bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annuler boolean DEFAULT false,
  dateinsert timestamp,
  nbcolis integer DEFAULT 0,
  no_fournisseur bigint,
  no_magasin bigint,
  no_rev_profil bigint,
  nomtable text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  transporteur text
);
CREATE TABLE IF NOT EXISTS tablepreparecritmod (
  no_tablepreparecritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_tableprepare bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Customers and mailing
CREATE TABLE IF NOT EXISTS membre (
  no_membre bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  aa1 integer DEFAULT 0,
  aa2 integer DEFAULT 0,
  aa3 integer DEFAULT 0,
  chef boolean DEFAULT false,
  crit1 text,
  crit2 text,
  crit3 text,
  date_create timestamp,
  ident text,
  jj1 integer DEFAULT 0,
  jj2 integer DEFAULT 0,
  jj3 integer DEFAULT 0,
  mail text,
  memo text,
  mm1 integer DEFAULT 0,
  mm2 integer DEFAULT 0,
  mm3 integer DEFAULT 0,
  no_familleclient bigint,
  nom text,
  prenom text,
  quarantaine integer NOT NULL DEFAULT 0,
  raisonsociale text,
  sexe integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tarification integer DEFAULT 0,
  tel1 text,
  tel2 text
);
CREATE TABLE IF NOT EXISTS familleclient (
  no_familleclient bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_create timestamp,
  flag integer DEFAULT 0,
  no_adresses bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS carte (
  no_carte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_emit timestamp,
  date_passage timestamp,
  date_validite timestamp,
  montant_cadeaux numeric DEFAULT 0,
  n_article integer DEFAULT 0,
  n_passage integer DEFAULT 0,
  n_point numeric DEFAULT 0,
  no_membre bigint,
  no_typecarte bigint,
  p_rem numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  total_article integer DEFAULT 0,
  total_passage integer DEFAULT 0,
  total_vente numeric DEFAULT 0,
  vente numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS typecarte (
  no_typecarte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS cartemagasin (
  no_cartemagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_magasin bigint,
  no_typecarte bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS codecarte (
  no_codecarte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_carte bigint,
  no_code bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS cachemembre (
  no_cachemembre bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  cle text,
  no_membre bigint,
  prefix text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS re_client (
  champ text,
  no_membre bigint
);
CREATE TABLE IF NOT EXISTS clidiffusion (
  no_clidiffusion bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  canal integer DEFAULT 0,
  libelle text,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tagmeta text
);
CREATE TABLE IF NOT EXISTS clidiffusionlien (
  no_clidiffusionlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_clidiffusion bigint,
  no_membre bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mailing (
  no_mailing bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_clo timestamp,
  date_exp timestamp,
  datecreation timestamp,
  libelle text,
  maj integer DEFAULT 0,
  no_membre bigint,
  params text,
  percentprepa integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  stat integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mailingmembre (
  no_mailingmembre bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_bon bigint,
  no_mailing bigint,
  no_membre bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Sales, payments, vouchers and prepaid cards
CREATE TABLE IF NOT EXISTS entvte (
  no_entvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  caisse integer DEFAULT 0,
  date_vte timestamp,
  flag_type integer DEFAULT 0,
  n_debit bigint,
  no_magasin bigint,
  no_membre bigint,
  no_vendeur bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS ligvte (
  no_ligvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annulation boolean DEFAULT false,
  flag integer DEFAULT 0,
  keytlr bigint,
  modeecole boolean DEFAULT false,
  no_carte bigint,
  no_entvte bigint,
  no_libelleproduit bigint,
  no_ligvteann bigint,
  no_membre bigint,
  no_vendeur bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS detvte (
  no_detvte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  code_tva text,
  date_vte timestamp,
  dateliv timestamp,
  defectueux boolean DEFAULT false,
  ecotaxeht numeric DEFAULT 0,
  ecotaxettc numeric DEFAULT 0,
  garantiedure integer DEFAULT 0,
  garantielegale integer DEFAULT 0,
  gdefectueux boolean DEFAULT false,
  maj integer DEFAULT 0,
  no_article bigint,
  no_classification bigint,
  no_libelleproduit bigint,
  no_ligvte bigint,
  pamp numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pvt numeric DEFAULT 0,
  pvtht numeric DEFAULT 0,
  pvtttc numeric DEFAULT 0,
  pvuht numeric DEFAULT 0,
  pvuttc numeric DEFAULT 0,
  qt_vte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remise numeric DEFAULT 0,
  remiseartht numeric DEFAULT 0,
  remiseartttc numeric DEFAULT 0,
  remiseht numeric DEFAULT 0,
  service boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  taxe1 numeric DEFAULT 0,
  taxe1_1 numeric DEFAULT 0,
  taxe1_2 numeric DEFAULT 0,
  taxe2 numeric DEFAULT 0,
  tva numeric DEFAULT 0,
  valeur_taxe1_1 numeric DEFAULT 0,
  valeur_taxe1_2 numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tvavte (
  no_tvavte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_tva text,
  ecotaxeht numeric DEFAULT 0,
  ecotaxettc numeric DEFAULT 0,
  no_ligvte bigint,
  pvtht numeric DEFAULT 0,
  pvtttc numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remiseartht numeric DEFAULT 0,
  remiseartttc numeric DEFAULT 0,
  remiseht numeric DEFAULT 0,
  remisettc numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  taxe1 numeric DEFAULT 0,
  tva numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS modreg (
  no_modreg bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_ligvte bigint,
  no_monnaies bigint,
  no_reglement bigint,
  no_rev_reglement bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  rg numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  type_reg text
);
CREATE TABLE IF NOT EXISTS reglement (
  no_reglement bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  flag integer DEFAULT 0,
  libelle text,
  libellecourt text,
  no_monnaies bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  remiseaveugle boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  type_reg text
);
CREATE TABLE IF NOT EXISTS rev_reglement (
  no_rev_reglement bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  flag integer DEFAULT 0,
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  type_reg text
);
CREATE TABLE IF NOT EXISTS bon (
  no_bon bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_emis timestamp,
  date_retour timestamp,
  date_validite timestamp,
  exterieur boolean DEFAULT false,
  flag integer DEFAULT 0,
  infotva text,
  libelle text,
  list_info_tva text,
  montant numeric DEFAULT 0,
  n_retour integer DEFAULT 0,
  no_code bigint,
  no_ligvte bigint,
  no_membre bigint,
  no_modreg bigint,
  no_monnaies bigint,
  no_si_entcdecli bigint,
  pluscher boolean DEFAULT false,
  pourcentage numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  reservation integer DEFAULT 0,
  seuil numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  transac_guid text,
  type_bon integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS cp_carte (
  no_cp_carte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  date_depart timestamp,
  date_validite timestamp,
  no_code bigint,
  no_cp_param bigint,
  no_membre bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  valeur numeric DEFAULT 0,
  vendue boolean DEFAULT false,
  verrou boolean DEFAULT false
);
CREATE TABLE IF NOT EXISTS cp_magasin (
  no_cp_magasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_cp_param bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS re_critmod (
  champ text,
  no_critmod bigint
);

-- Sales-side services
CREATE TABLE IF NOT EXISTS ts_params (
  no_ts_params bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_critmod bigint,
  optionxml text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS ts_suivis (
  no_ts_suivis bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  datecreation timestamp,
  dateenvoie timestamp,
  daterecuperation timestamp,
  dateretour timestamp,
  no_detvte bigint,
  no_magasin bigint,
  no_membre bigint,
  no_ts_params bigint,
  noteclient text,
  noteservice text,
  pvt numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  reglementfait boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS ts_critmod (
  no_ts_critmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_libtaille bigint,
  no_ts_suivis bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS topventeent (
  no_topventeent bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  libelle text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS topvente (
  no_topvente bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  description text,
  info1 text,
  info2 text,
  no_critmod bigint,
  no_topventeent bigint,
  position integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS freepry (
  no_freepry bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  codeclassification text,
  cptvte integer DEFAULT 0,
  email text,
  exclient text,
  libelle text,
  montantch numeric DEFAULT 0,
  no_classification bigint,
  no_magasin bigint,
  no_membre bigint,
  pvttc numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS re_freepry (
  champ text,
  no_freepry bigint
);
CREATE TABLE IF NOT EXISTS entremisebanque (
  no_entremisebanque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_remise text,
  date timestamp,
  libelle text,
  no_comptebanque bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  remisebanque numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS remisebanque (
  no_remisebanque bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS budget (
  no_budget bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  montant numeric DEFAULT 0,
  no_classification bigint,
  no_collection bigint,
  no_fournisseur bigint,
  no_marque bigint,
  qte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS objectif (
  no_objectif bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  ca_prev numeric DEFAULT 0,
  date_vte timestamp,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS objectifs_vendeur (
  no_objectifs_vendeur bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  ca_prev numeric DEFAULT 0,
  date_vte timestamp,
  no_vendeur bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS compterpassage (
  no_compterpassage bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  heure timestamp,
  idcapteur integer DEFAULT 0,
  idmachine integer DEFAULT 0,
  no_magasin bigint,
  passage integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  sens integer DEFAULT 0,
  t_lastmaj timestamp,
  t_lastmodif timestamp DEFAULT now(),
  tagmeta text
);

-- Store movements (mvt*)
CREATE TABLE IF NOT EXISTS mvtent (
  no_mvtent bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  autocoef boolean DEFAULT false,
  coef_pa numeric DEFAULT 0,
  frais numeric DEFAULT 0,
  fraiscoef numeric DEFAULT 0,
  libelle text,
  multi boolean DEFAULT false,
  no_collection bigint,
  no_fournisseur bigint,
  no_membre bigint,
  no_membrevte bigint,
  optionent integer DEFAULT 0,
  parite numeric DEFAULT 0,
  politiquedesaisie integer DEFAULT 0,
  politiqueprixboutique integer DEFAULT 0,
  politiqueprixcession integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tarification integer DEFAULT 0,
  textinfo text,
  typeventeinternet integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mvtmagasin (
  no_mvtmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  action boolean DEFAULT false,
  anciencode bigint,
  annulation boolean DEFAULT false,
  code_ent bigint,
  coef_pa numeric DEFAULT 0,
  coef_pa_taxe numeric DEFAULT 0,
  date_ent timestamp,
  date_modif timestamp,
  date_vte timestamp,
  datevaleur timestamp,
  datevalidation timestamp,
  flag integer DEFAULT 0,
  flag_type integer DEFAULT 0,
  heureutc timestamp,
  keytlr bigint,
  mag bigint,
  maj integer DEFAULT 0,
  modifsens boolean DEFAULT false,
  no_collection bigint,
  no_entmvt bigint,
  no_magasin bigint,
  no_magasinlien bigint,
  no_mvtent bigint,
  no_mvtmagasinclone bigint,
  no_mvtmagasinlien bigint,
  no_rev_profil bigint,
  print integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  sens integer DEFAULT 0,
  soustype integer DEFAULT 0,
  soustypeclone integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  t_qt_a integer DEFAULT 0,
  t_qt_cde integer DEFAULT 0,
  t_qt_mvt integer DEFAULT 0,
  t_qt_mvtcde integer DEFAULT 0,
  tag text,
  tagmeta text,
  tagvte text,
  typeent integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mvtlig (
  no_mvtlig bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annulation boolean DEFAULT false,
  code_ligne bigint,
  flag integer DEFAULT 0,
  heureutc timestamp,
  keytlr bigint,
  maj integer DEFAULT 0,
  no_critmod bigint,
  no_entmvt bigint,
  no_mvtmagasin bigint,
  no_rev_profil bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  t_qt_a integer DEFAULT 0,
  t_qt_cde integer DEFAULT 0,
  t_qt_mvt integer DEFAULT 0,
  t_qt_mvtcde integer DEFAULT 0,
  tag text
);
CREATE TABLE IF NOT EXISTS mvtdet (
  no_mvtdet bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  maj integer DEFAULT 0,
  manuel integer DEFAULT 0,
  metriquepv integer DEFAULT 0,
  metriqueqte integer DEFAULT 0,
  no_article bigint,
  no_critmod bigint,
  no_libtaille bigint,
  no_magasin bigint,
  no_mvtlig bigint,
  no_mvtmagasin bigint,
  ordre integer DEFAULT 0,
  paht numeric DEFAULT 0,
  paht2 numeric DEFAULT 0,
  pamp numeric DEFAULT 0,
  pcf numeric DEFAULT 0,
  pcf2 numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  pvht2 numeric DEFAULT 0,
  pvttc numeric DEFAULT 0,
  pvttc2 numeric DEFAULT 0,
  qt_a integer DEFAULT 0,
  qt_cde integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qt_mvt integer DEFAULT 0,
  qt_mvtcde integer DEFAULT 0,
  qtegratuite integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_code_tva text,
  t_datevaleur timestamp,
  t_flag_type integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  t_maj integer DEFAULT 0,
  t_sens integer DEFAULT 0,
  t_soustype integer DEFAULT 0,
  t_taxe1 numeric DEFAULT 0,
  t_taxe2 numeric DEFAULT 0,
  t_tva numeric DEFAULT 0,
  t_typeent integer DEFAULT 0,
  tarification integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mvtdetdate (
  no_mvtdetdate bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  datevaleur timestamp,
  no_mvtdet bigint,
  qt_mvt integer DEFAULT 0,
  qt_mvtcde integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mvtcde (
  no_mvtcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  coefpa numeric DEFAULT 0,
  no_entcde bigint,
  no_entmvt bigint,
  no_magasinrec bigint,
  no_mvtent bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mvtrec (
  no_mvtrec bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_entmvt bigint,
  no_magasinrec bigint,
  no_mvtent bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mvtmagasinlien (
  no_mvtmagasinlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_mvtmagasinref bigint,
  no_mvtmagasinvers bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text
);

-- Supplier orders and receptions
CREATE TABLE IF NOT EXISTS entcde (
  no_entcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  action integer DEFAULT 0,
  annulation boolean DEFAULT false,
  code_ent bigint,
  coef_pa numeric DEFAULT 0,
  date_ent timestamp,
  date_vte timestamp,
  datevaleur timestamp,
  entmulti bigint,
  flag integer DEFAULT 0,
  flag_type integer DEFAULT 0,
  frais numeric DEFAULT 0,
  heureutc timestamp,
  keytlr bigint,
  libelle text,
  maj integer DEFAULT 0,
  majattend boolean DEFAULT false,
  majpv integer DEFAULT 0,
  memo text,
  multi boolean DEFAULT false,
  no_collection bigint,
  no_double_monnaie bigint,
  no_entcdeclone bigint,
  no_entcdelien bigint,
  no_entech bigint,
  no_fournisseur bigint,
  no_magasin bigint,
  no_magasinlien bigint,
  no_rev_profil bigint,
  pa numeric DEFAULT 0,
  parite numeric DEFAULT 0,
  patheo_ann numeric DEFAULT 0,
  patheo_liv numeric DEFAULT 0,
  print integer DEFAULT 0,
  pv numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  qt_ann integer DEFAULT 0,
  qt_cde integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qtreel_liv integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  reliquat boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text,
  typeent integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ligcde (
  no_ligcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annulation boolean DEFAULT false,
  code_ligne bigint,
  date_liv timestamp,
  heureutc timestamp,
  libelle text,
  ligmulti bigint,
  metiercolis bigint,
  no_colisgrille bigint,
  no_critmod bigint,
  no_entcde bigint,
  no_rev_profil bigint,
  pa numeric DEFAULT 0,
  patheo_ann numeric DEFAULT 0,
  patheo_liv numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  qt_ann integer DEFAULT 0,
  qt_cde integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qtecolis integer DEFAULT 0,
  qtreel_liv integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  reliquat boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  tag text
);
CREATE TABLE IF NOT EXISTS detcde (
  no_detcde bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  maj integer DEFAULT 0,
  metriquepv integer DEFAULT 0,
  metriqueqte integer DEFAULT 0,
  no_article bigint,
  no_libtaille bigint,
  no_ligcde bigint,
  no_pamonnaies bigint,
  pa numeric DEFAULT 0,
  pa2 numeric DEFAULT 0,
  pa_hc numeric DEFAULT 0,
  pa_hc2 numeric DEFAULT 0,
  pamp numeric DEFAULT 0,
  pcf numeric DEFAULT 0,
  pcf2 numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pv2 numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  pvht2 numeric DEFAULT 0,
  qt_a integer DEFAULT 0,
  qt_ann integer DEFAULT 0,
  qt_cde integer DEFAULT 0,
  qt_lcde integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qt_mvtcde integer DEFAULT 0,
  qt_reliquat integer DEFAULT 0,
  qtegratuite integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  statutvte integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  taxe1 numeric DEFAULT 0,
  taxe2 numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS entmvt (
  no_entmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annulation boolean DEFAULT false,
  code_ent bigint,
  coef_pa numeric DEFAULT 0,
  date_ent timestamp,
  datevaleur timestamp,
  entmulti bigint,
  flag integer DEFAULT 0,
  flag_type integer DEFAULT 0,
  frais numeric DEFAULT 0,
  heureutc timestamp,
  keytlr bigint,
  libelle text,
  maj integer DEFAULT 0,
  majattend boolean DEFAULT false,
  majpv integer DEFAULT 0,
  memo text,
  multi boolean DEFAULT false,
  no_collection bigint,
  no_double_monnaie bigint,
  no_entech bigint,
  no_entmvtclone bigint,
  no_entmvtlien bigint,
  no_fournisseur bigint,
  no_magasin bigint,
  no_rev_profil bigint,
  pa numeric DEFAULT 0,
  parite numeric DEFAULT 0,
  print integer DEFAULT 0,
  pv numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  qt_liv integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  tag text,
  tagmeta text,
  typeent integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ligmvt (
  no_ligmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  annulation boolean DEFAULT false,
  code_ligne bigint,
  date_liv timestamp,
  heureutc timestamp,
  libelle text,
  ligmulti bigint,
  metiercolis bigint,
  no_colisgrille bigint,
  no_critmod bigint,
  no_entmvt bigint,
  no_ligcde bigint,
  no_ligmvtlien bigint,
  no_rev_profil bigint,
  pa numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qtecolis integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  reliquat boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  tag text
);
CREATE TABLE IF NOT EXISTS detmvt (
  no_detmvt bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  maj integer DEFAULT 0,
  metriquepv integer DEFAULT 0,
  metriqueqte integer DEFAULT 0,
  no_article bigint,
  no_detcde bigint,
  no_libtaille bigint,
  no_ligmvt bigint,
  no_pamonnaies bigint,
  pa numeric DEFAULT 0,
  pa2 numeric DEFAULT 0,
  pa_hc numeric DEFAULT 0,
  pa_hc2 numeric DEFAULT 0,
  pamp numeric DEFAULT 0,
  pcf numeric DEFAULT 0,
  pcf2 numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pv2 numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  pvht2 numeric DEFAULT 0,
  qt_ann integer DEFAULT 0,
  qt_cde integer DEFAULT 0,
  qt_lcde integer DEFAULT 0,
  qt_liv integer DEFAULT 0,
  qt_reliquat integer DEFAULT 0,
  qtegratuite integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_datevaleur timestamp,
  t_flag_type integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  t_maj integer DEFAULT 0,
  taxe1 numeric DEFAULT 0,
  taxe2 numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS pamonnaies (
  no_pamonnaies bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_detcde bigint,
  no_detmvt bigint,
  no_monnaies bigint,
  pa numeric DEFAULT 0,
  pa_hc numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS entech (
  no_entech bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_ent timestamp,
  libelle text,
  no_collection bigint,
  no_fournisseur bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS valorisation (
  no_valorisation bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_dispotaille bigint,
  no_profil bigint,
  pa numeric DEFAULT 0,
  pcf numeric DEFAULT 0,
  pvht numeric DEFAULT 0,
  pvtht numeric DEFAULT 0,
  pvttc numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS valorisationlien (
  no_valorisationlien bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_ligmvt bigint,
  no_valorisation bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Barcode batches
CREATE TABLE IF NOT EXISTS barreent (
  no_barreent bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  coef_pa numeric DEFAULT 0,
  date_modif timestamp,
  libelle text,
  lienauto boolean DEFAULT false,
  ndemarque bigint,
  no_invent bigint,
  no_magasin bigint,
  no_magasinlien bigint,
  no_membre bigint,
  no_profil bigint,
  no_soldeentete bigint,
  notask bigint,
  option text,
  politiquedesaisie integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  soustype integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  t_n_codes_maj integer DEFAULT 0,
  t_qte integer DEFAULT 0,
  tag text,
  transporteur text,
  typeent integer DEFAULT 0,
  urllog text
);
CREATE TABLE IF NOT EXISTS barrelien (
  no_barrelien bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_barreent bigint,
  no_entcde bigint,
  no_mvtmagasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS barrecode (
  no_barrecode bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  codeid text,
  date_modif timestamp,
  no_barreent bigint,
  pa numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  qte integer DEFAULT 0,
  qtemaj integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS enttrabar (
  no_enttrabar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  coef_pa numeric DEFAULT 0,
  date timestamp,
  libelle text,
  maj integer DEFAULT 0,
  n_codes_maj integer DEFAULT 0,
  no_collection bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  soustype integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tracode (
  no_tracode bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  maj integer DEFAULT 0,
  no_enttrabar bigint,
  no_magasin bigint,
  no_magasinlien bigint,
  qte_d numeric DEFAULT 0,
  qte_m numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tralienbar (
  no_tralienbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_enttrabar bigint,
  no_mvtmagasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS entrecbar (
  no_entrecbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  libelle text,
  maj integer DEFAULT 0,
  n_codes_maj integer DEFAULT 0,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lienrecbar (
  no_lienrecbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_entcde bigint,
  no_entrecbar bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS entprixbar (
  no_entprixbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  alsarticle bigint[],
  code text,
  code_magasin smallint DEFAULT 0,
  code_modele text,
  date timestamp,
  libelle text,
  libelle_niveau1 text,
  libelle_niveau2 text,
  libelle_niveau3 text,
  libelle_niveau4 text,
  libelle_taille text,
  magnom text,
  magville text,
  maj integer DEFAULT 0,
  n_codes_maj integer DEFAULT 0,
  nb_code integer DEFAULT 0,
  no_article bigint,
  no_code bigint,
  no_critmod bigint,
  no_libtaille bigint,
  no_magasin bigint,
  no_marque bigint,
  no_soldemagasin bigint,
  nom_code text,
  nomsociete text,
  pv_chp numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  sm_valide_fiche integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS entinvbar (
  no_entinvbar bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  libelle text,
  maj integer DEFAULT 0,
  n_codes_maj integer DEFAULT 0,
  no_invent bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invcode (
  no_invcode bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code text,
  no_entinvbar bigint,
  qte_d numeric DEFAULT 0,
  qte_m numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Stock counts
CREATE TABLE IF NOT EXISTS invent (
  no_invent bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  date_derniere_prepa timestamp,
  filtre text,
  libelle text,
  newformat boolean DEFAULT false,
  no_entmvt bigint,
  no_monnaies bigint,
  percentprepa integer DEFAULT 0,
  priv boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  stat integer DEFAULT 0,
  state integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invmagasin (
  no_invmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_invent bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invarticle (
  no_invarticle bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  decote numeric DEFAULT 0,
  no_article bigint,
  no_invent bigint,
  no_invmagasin bigint,
  pamp numeric DEFAULT 0,
  qsb integer DEFAULT 0,
  qsi integer DEFAULT 0,
  qsr integer DEFAULT 0,
  qtransit integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invcritmod (
  no_invcritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_invent bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invnewarticle (
  no_invnewarticle bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  decote numeric DEFAULT 0,
  no_article bigint,
  no_invent bigint,
  no_invmagasin bigint,
  pamp numeric DEFAULT 0,
  qsb integer DEFAULT 0,
  qsi integer DEFAULT 0,
  qsr integer DEFAULT 0,
  qtransit integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS invnewcritmod (
  no_invnewcritmod bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_invent bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Invoices
CREATE TABLE IF NOT EXISTS facture (
  no_facture bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  ac_adresse1 text,
  ac_adresse2 text,
  ac_adresse3 text,
  ac_code_naf text,
  ac_code_poste text,
  ac_nom text,
  ac_pays text,
  ac_raisonsociale text,
  ac_rcs text,
  ac_siret text,
  ac_tva_intra text,
  ac_ville text,
  acompte numeric DEFAULT 0,
  action integer DEFAULT 0,
  annee integer DEFAULT 0,
  codefacture bigint,
  codefsoc text,
  datecreation timestamp,
  dateexigibilite timestamp,
  dateimpression timestamp,
  ecotaxeht numeric DEFAULT 0,
  ecotaxettc numeric DEFAULT 0,
  frais numeric DEFAULT 0,
  heure timestamp,
  heureutc timestamp,
  modeecole boolean DEFAULT false,
  montantnet numeric DEFAULT 0,
  montantpartaux numeric DEFAULT 0,
  n_ligne integer DEFAULT 0,
  no_familleclient bigint,
  no_last_facture bigint,
  no_magasin bigint,
  no_membre bigint,
  no_rev_client bigint,
  no_rev_entite bigint,
  no_rev_profil bigint,
  no_societe bigint,
  nolien integer DEFAULT 0,
  nomlogiciel text,
  note text,
  pvtht numeric DEFAULT 0,
  pvtttc numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remiseht numeric DEFAULT 0,
  remisettc numeric DEFAULT 0,
  sens integer DEFAULT 0,
  signature text,
  t_annulation boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  t_no_new_facture bigint,
  t_nolien integer DEFAULT 0,
  ticket integer DEFAULT 0,
  tva numeric DEFAULT 0,
  type integer DEFAULT 0,
  typeservice integer DEFAULT 0,
  typeversion integer DEFAULT 0,
  version bigint
);
CREATE TABLE IF NOT EXISTS facturelig (
  no_facturelig bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  categorie1 text,
  categorie2 text,
  categorie3 text,
  categorie4 text,
  classificationlibelle text,
  code text,
  code_modele text,
  code_tva text,
  codeclassification text,
  coderef text,
  dateliv timestamp,
  ecotaxe boolean DEFAULT false,
  ecotaxeht numeric DEFAULT 0,
  ecotaxettc numeric DEFAULT 0,
  garantiedure integer DEFAULT 0,
  garantielegale integer DEFAULT 0,
  libelleproduit text,
  marque text,
  niveau1 text,
  niveau2 text,
  niveau3 text,
  niveau4 text,
  nligne integer DEFAULT 0,
  no_detvte bigint,
  no_facture bigint,
  no_mvtdet bigint,
  pvtht numeric DEFAULT 0,
  pvtttc numeric DEFAULT 0,
  pvuht numeric DEFAULT 0,
  pvuttc numeric DEFAULT 0,
  qt_vte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remiseht numeric DEFAULT 0,
  remisettc numeric DEFAULT 0,
  service boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  taille text,
  taxe1 numeric DEFAULT 0,
  taxe1_1 numeric DEFAULT 0,
  taxe1_2 numeric DEFAULT 0,
  taxe2 numeric DEFAULT 0,
  tva numeric DEFAULT 0,
  unite text,
  valeur_taxe1_1 numeric DEFAULT 0,
  valeur_taxe1_2 numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS facturelien (
  no_facturelien bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_facture bigint,
  no_ligvte bigint,
  no_magasin bigint,
  no_mvtmagasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS facturemodreg (
  no_facturemodreg bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  libelle text,
  no_facturelien bigint,
  no_modreg bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  rg numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  type_reg text
);
CREATE TABLE IF NOT EXISTS ligvtefacture (
  no_ligvtefacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_facture bigint,
  no_ligvte bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS mvtmagasinfacture (
  no_mvtmagasinfacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_facture bigint,
  no_ligvte bigint,
  no_magasin bigint,
  no_mvtmagasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tvafacture (
  no_tvafacture bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  code_tva text,
  ecotaxeht numeric DEFAULT 0,
  ecotaxettc numeric DEFAULT 0,
  no_facture bigint,
  pvtht numeric DEFAULT 0,
  pvtttc numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remiseartht numeric DEFAULT 0,
  remiseartttc numeric DEFAULT 0,
  remiseht numeric DEFAULT 0,
  remisettc numeric DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  taxe1 numeric DEFAULT 0,
  tva numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS duplicata (
  no_duplicata bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  heure timestamp,
  motif text,
  no_facture bigint,
  no_rev_user bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  ticket integer DEFAULT 0,
  type_impression integer DEFAULT 0,
  version bigint
);

-- Lot plans, promotions and markdowns
CREATE TABLE IF NOT EXISTS lotplan (
  no_lotplan bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  datedebut timestamp,
  datefin timestamp,
  libelle text,
  maj integer DEFAULT 0,
  no_entmvt bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lotplanmagasin (
  no_lotplanmagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_lotplan bigint,
  no_magasin bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  stock integer DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lot (
  no_lot bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_lotplan bigint,
  qte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lotprix (
  no_lotprix bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  autoriser boolean DEFAULT false,
  newpv numeric DEFAULT 0,
  newqte integer DEFAULT 0,
  no_article bigint,
  no_lottaille bigint,
  no_magasin bigint,
  p100 numeric DEFAULT 0,
  pv numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lottaille (
  no_lottaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_libtaille bigint,
  no_lot bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lotcomposant (
  no_lotcomposant bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_critmod bigint,
  no_libtaille bigint,
  no_lot bigint,
  qte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS lotcomposanttaille (
  no_lotcomposanttaille bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_libtaille bigint,
  no_lotcomposant bigint,
  no_lottaille bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS promogroup (
  no_promogroup bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  isdernier boolean DEFAULT false,
  isfixe boolean DEFAULT false,
  isnonlimite boolean DEFAULT false,
  isroundeuro boolean DEFAULT false,
  libelle text,
  montantbase numeric DEFAULT 0,
  montantremise numeric DEFAULT 0,
  no_lotplan bigint,
  pourcentage numeric DEFAULT 0,
  pvfixe numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  remisemontant boolean DEFAULT false,
  solde boolean DEFAULT false,
  t_lastmodif timestamp DEFAULT now(),
  tousles boolean DEFAULT false,
  vterfs boolean DEFAULT false
);
CREATE TABLE IF NOT EXISTS promounite (
  no_promounite bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  filtrexml text,
  no_promogroup bigint,
  qte integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS soldeentete (
  no_soldeentete bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  alldate boolean DEFAULT false,
  code bigint,
  date_debut timestamp,
  date_fin timestamp,
  internet boolean DEFAULT false,
  libelle text,
  magasin boolean DEFAULT false,
  ndemarque integer DEFAULT 0,
  promotion boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  typearrondi integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS soldemagasin (
  no_soldemagasin bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  acqtet integer DEFAULT 0,
  adqet integer DEFAULT 0,
  apamp numeric DEFAULT 0,
  asquet integer DEFAULT 0,
  date1 timestamp,
  date2 timestamp,
  date3 timestamp,
  date4 timestamp,
  date5 timestamp,
  date6 timestamp,
  date_fin timestamp,
  description text,
  dqtet integer DEFAULT 0,
  isauto boolean DEFAULT false,
  madate timestamp,
  maheure timestamp,
  no_magasin bigint,
  no_soldeentete bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS soldeprix (
  no_soldeprix bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_article bigint,
  no_soldemagasin bigint,
  p1 numeric DEFAULT 0,
  p2 numeric DEFAULT 0,
  p3 numeric DEFAULT 0,
  p4 numeric DEFAULT 0,
  p5 numeric DEFAULT 0,
  p6 numeric DEFAULT 0,
  pvs1 numeric DEFAULT 0,
  pvs2 numeric DEFAULT 0,
  pvs3 numeric DEFAULT 0,
  pvs4 numeric DEFAULT 0,
  pvs5 numeric DEFAULT 0,
  pvs6 numeric DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Alerts, tasks, definitions and system
CREATE TABLE IF NOT EXISTS alerte (
  no_alerte bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date timestamp,
  filtre text,
  libelle text,
  nb_jours integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  type_alerte integer DEFAULT 0,
  valeur numeric DEFAULT 0
);
CREATE TABLE IF NOT EXISTS alerte_article (
  no_alerte_article bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_debut timestamp,
  date_fin timestamp,
  enalerte boolean DEFAULT false,
  no_alerte bigint,
  no_article bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS task (
  no_task bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  date_modif timestamp,
  libelle text,
  no_barreent bigint,
  no_ligvte bigint,
  no_magasin bigint,
  no_mvtmagasin bigint,
  no_profil bigint,
  no_si_entcdecli bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now(),
  traite boolean DEFAULT false,
  traite2 boolean DEFAULT false,
  typeent integer DEFAULT 0,
  urllog text
);
CREATE TABLE IF NOT EXISTS operations (
  no_operations bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  flag integer DEFAULT 0,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS definitions (
  no_definitions bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  category integer DEFAULT 0,
  def text,
  enabled boolean DEFAULT false,
  libelle text,
  md5 text,
  no_profil bigint,
  path text,
  protected boolean DEFAULT false,
  quarantaine integer NOT NULL DEFAULT 0,
  revision integer DEFAULT 0,
  selector text,
  t_lastmodif timestamp DEFAULT now(),
  uid text
);
CREATE TABLE IF NOT EXISTS mini_report_profil (
  no_mini_report_profil bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  location text,
  no_definitions bigint,
  no_profil bigint,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- Photos of the per-site texts (si_*.no_sequencephoto)
CREATE TABLE IF NOT EXISTS photo (
  no_photo bigint PRIMARY KEY DEFAULT nextval('polaris_no'),
  no_sequencephoto bigint,
  ordre integer DEFAULT 0,
  fichier text,
  quarantaine integer NOT NULL DEFAULT 0,
  t_lastmodif timestamp DEFAULT now()
);

-- SQL functions called by 006's queries
CREATE OR REPLACE FUNCTION polaris_unaccent(text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT translate($1, 'àâäáãåçéèêëíìîïñóòôöõúùûüýÿœÀÂÄÁÃÅÇÉÈÊËÍÌÎÏÑÓÒÔÖÕÚÙÛÜÝŸ', 'aaaaaaceeeeiiiinooooouuuuyyoAAAAAACEEEEIIIINOOOOOUUUUYY') $$;
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');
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
CREATE OR REPLACE FUNCTION photo(bigint) RETURNS text LANGUAGE sql STABLE AS
$$ SELECT fichier FROM photo WHERE no_sequencephoto = $1 AND quarantaine = 0 ORDER BY ordre, no_photo LIMIT 1 $$;
CREATE OR REPLACE FUNCTION photos(bigint) RETURNS text[] LANGUAGE sql STABLE AS
$$ SELECT COALESCE(array_agg(fichier ORDER BY ordre, no_photo), '{}') FROM photo WHERE no_sequencephoto = $1 AND quarantaine = 0 $$;

-- Views read by 006 (stock history since a date, store filters, movement API, auto-tags)
CREATE OR REPLACE VIEW _view_histo_vte AS
  SELECT d.no_article, e.date_vte AS datevaleur, d.qt_vte AS qte, d.qt_vte * d.pamp AS paqte
  FROM detvte AS d JOIN ligvte AS l USING (no_ligvte) JOIN entvte AS e USING (no_entvte) WHERE d.quarantaine = 0;
CREATE OR REPLACE VIEW _view_histo_traemission AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 64 AND mm.maj = 2 AND NOT mm.annulation;
CREATE OR REPLACE VIEW _view_histo_traemissiontheorique AS
  SELECT d.no_article, mm.datevaleur, d.qt_cde AS qte, d.qt_cde * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 64 AND mm.maj < 2 AND NOT mm.annulation;
CREATE OR REPLACE VIEW _view_histo_trareception AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 128 AND mm.maj = 2 AND NOT mm.annulation;
CREATE OR REPLACE VIEW _view_histo_receptransit AS
  SELECT d.no_article, mm.datevaleur, d.qt_cde AS qte, d.qt_cde * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 128 AND mm.maj < 2 AND NOT mm.annulation;
CREATE OR REPLACE VIEW _view_histo_vtegros AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt AS qte, d.qt_mvt * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 192 AND mm.maj = 2 AND NOT mm.annulation;
CREATE OR REPLACE VIEW _view_histo_mvt AS
  SELECT d.no_article, mm.datevaleur, d.qt_mvt * COALESCE(d.t_sens, mm.sens, 1) AS qte, d.qt_mvt * COALESCE(d.t_sens, mm.sens, 1) * d.paht AS paqte
  FROM mvtdet AS d JOIN mvtlig AS l USING (no_mvtlig) JOIN mvtmagasin AS mm ON mm.no_mvtmagasin = l.no_mvtmagasin
  WHERE mm.typeent = 2 AND mm.maj = 2 AND NOT mm.annulation
  UNION ALL
  SELECT d.no_article, e.date_ent, d.qt_liv, d.qt_liv * d.pa
  FROM detmvt AS d JOIN ligmvt AS l USING (no_ligmvt) JOIN entmvt AS e USING (no_entmvt) WHERE NOT e.annulation AND e.quarantaine = 0;
CREATE OR REPLACE VIEW _view_magasind AS SELECT m.no_magasin AS no_magasind, m.* FROM magasin AS m;
CREATE OR REPLACE VIEW _view_magasinc AS SELECT m.no_magasin AS no_magasinc, m.* FROM magasin AS m;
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
         mm.keytlr AS lien, l.tag AS tagligne, m.code_magasin, ml.code_magasin AS code_magasinlien, d.no_article, l.no_critmod, d.no_libtaille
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
-- ADDSTR(a, sep, b) (also defined above for the filters): a and b joined by sep, the empty one
-- left out; NULL when both are NULL, so that a LEFT JOIN that found no account gives NULL (the
-- export's "addstr(compte, '|', libelle) IS NOT NULL").
CREATE OR REPLACE FUNCTION ADDSTR(a text, sep text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN a IS NULL AND b IS NULL THEN NULL WHEN COALESCE(a, '') = '' THEN COALESCE(b, '') WHEN COALESCE(b, '') = '' THEN a ELSE a || sep || b END
$$;

CREATE TABLE IF NOT EXISTS societe (no_societe bigint PRIMARY KEY);
CREATE TABLE IF NOT EXISTS magasin (no_magasin bigint PRIMARY KEY);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_magasin integer;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_societe bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_monnaies bigint;

CREATE TABLE IF NOT EXISTS reglement (no_reglement bigint PRIMARY KEY);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS type_reg varchar(10);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS libelle varchar(100);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS membre (no_membre bigint PRIMARY KEY);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS no_familleclient bigint;
CREATE TABLE IF NOT EXISTS carte (no_carte bigint PRIMARY KEY);
ALTER TABLE carte ADD COLUMN IF NOT EXISTS no_membre bigint;

CREATE TABLE IF NOT EXISTS modele (no_modele bigint PRIMARY KEY);
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;
CREATE TABLE IF NOT EXISTS critmod (no_critmod bigint PRIMARY KEY);
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_modele bigint;
CREATE TABLE IF NOT EXISTS sous_famille (no_sous_famille bigint PRIMARY KEY);
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;

CREATE TABLE IF NOT EXISTS code (no_code bigint PRIMARY KEY);
ALTER TABLE code ADD COLUMN IF NOT EXISTS code varchar(50);
CREATE TABLE IF NOT EXISTS bon (no_bon bigint PRIMARY KEY);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_code bigint;

-- Sale header: cloture = day closed, compta = already exported to accounting.
CREATE TABLE IF NOT EXISTS entvte (no_entvte bigint PRIMARY KEY);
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
