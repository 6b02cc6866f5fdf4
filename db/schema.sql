-- Schema of the program's database (PostgreSQL): every table, view and function a job reads or writes.
-- Keys are bigint numbers allotted in steps of 16384; 16384 is a default row.

CREATE SEQUENCE IF NOT EXISTS polaris_no START WITH 32768 INCREMENT BY 16384;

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
