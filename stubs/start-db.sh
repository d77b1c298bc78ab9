#!/usr/bin/env bash
# Stand-in for the Oracle server: starts the machine's PostgreSQL and re-creates the login
# batch/batch and its database batch with empty tracking tables from src/batch_tables.sql.
set -e
cd "$(dirname "$0")/.."
service postgresql start >/dev/null
until su postgres -c 'pg_isready -q'; do sleep 1; done
su postgres -c psql <<'SQL' >/dev/null
SET client_min_messages = warning;
DROP DATABASE IF EXISTS batch;
DROP ROLE IF EXISTS batch;
CREATE ROLE batch LOGIN PASSWORD 'batch';
CREATE DATABASE batch OWNER batch;
SQL
PGPASSWORD=batch psql -q -v ON_ERROR_STOP=1 -h localhost -U batch batch -f src/batch_tables.sql
# The program writes the time as an unquoted yyyyMMddHHmmss number, which Oracle's TO_DATE reads
# as its digits; PostgreSQL's own to_date takes text and drops the time.
PGPASSWORD=batch psql -q -v ON_ERROR_STOP=1 -h localhost -U batch batch <<'SQL'
CREATE FUNCTION to_date(BIGINT, TEXT) RETURNS TIMESTAMP
    AS 'SELECT to_timestamp($1::TEXT, $2)::TIMESTAMP' LANGUAGE SQL;
SQL
