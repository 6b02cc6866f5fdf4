#!/bin/bash
# Starts PostgreSQL if needed and (re)creates database $1 (default polaris) from db/schema.sql.
# Usage: db/create.sh [dbname] [--keep]   --keep: leave an existing database as it is.
set -e
DB=${1:-polaris}
HERE=$(cd "$(dirname "$0")" && pwd)
if ! pg_lsclusters -h 2>/dev/null | grep -q online; then
  pg_ctlcluster 15 main start
fi
psql_pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_pg -tc "SELECT 1 FROM pg_roles WHERE rolname='polaris'" | grep -q 1 \
  || psql_pg -c "CREATE ROLE polaris LOGIN PASSWORD 'polaris' CREATEDB"
if [ "$2" = "--keep" ] && psql_pg -tc "SELECT 1 FROM pg_database WHERE datname='$DB'" | grep -q 1; then
  exit 0
fi
psql_pg -c "SET client_min_messages=warning" -c "DROP DATABASE IF EXISTS $DB" -c "CREATE DATABASE $DB OWNER polaris"
PGPASSWORD=polaris psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U polaris -d "$DB" -f "$HERE/schema.sql"
