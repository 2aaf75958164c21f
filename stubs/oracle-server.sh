#!/usr/bin/env bash
# Stand-in for the Oracle server: installs Debian's PostgreSQL when it is missing, starts it, and
# creates the login and the database that the tests and the README use, reached as
# Connect(DataBaseType.Oracle, "localhost/orcl", "adodb", "adodb"). It also gives that database
# Oracle's TO_DATE, which keeps the time of day (PostgreSQL's own returns a date alone).
# Runs as root; safe to run again.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
pg_lsclusters -h | grep -q . || pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main
pg_lsclusters -h | while read -r ver name port status _rest; do
  [ "$status" = online ] && continue
  # A socket lock left by a server that no longer runs blocks the start when its PID is now another program's.
  lock=/var/run/postgresql/.s.PGSQL.$port.lock
  if [ -f "$lock" ] && [ "$(cat "/proc/$(head -n 1 "$lock")/comm" 2>/dev/null)" != postgres ]; then rm -f "$lock"; fi
  pg_ctlcluster "$ver" "$name" start
done

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres <<'SQL'
DO $$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'adodb') THEN
    CREATE ROLE adodb LOGIN PASSWORD 'adodb';
  END IF;
END $$;
SQL
as_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'orcl'" | grep -q 1 || runuser -u postgres -- createdb -O adodb orcl
as_postgres -d orcl <<'SQL'
ALTER DATABASE orcl SET search_path = "$user", public, pg_catalog;
CREATE OR REPLACE FUNCTION public.to_date(text, text) RETURNS timestamp LANGUAGE sql STABLE
  AS $$ SELECT pg_catalog.to_timestamp($1, $2)::timestamp $$;
SQL
