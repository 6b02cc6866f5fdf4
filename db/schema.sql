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
);
