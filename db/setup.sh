#!/usr/bin/env bash
# Starts a local PostgreSQL if none answers on localhost, creates the role and the two databases of
# appsettings.json if missing, and applies the schema files. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"

if ! pg_isready -h localhost -q; then
  if [ "$(id -u)" = 0 ]; then
    if [ -z "$(pg_lsclusters -h)" ]; then
      pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
    fi
    read -r version cluster _ < <(pg_lsclusters -h | head -1)
    pg_ctlcluster "$version" "$cluster" start
  fi
  for _ in $(seq 30); do pg_isready -h localhost -q && break; sleep 1; done
fi

# As root the administrative statements run as the postgres user.
admin() {
  if [ "$(id -u)" = 0 ]; then su postgres -c "psql -qAt -v ON_ERROR_STOP=1 -c \"$1\""; else psql -qAt -v ON_ERROR_STOP=1 -d postgres -c "$1"; fi
}

[ "$(admin "SELECT 1 FROM pg_roles WHERE rolname = 'backend'")" = 1 ] || admin "CREATE ROLE backend LOGIN PASSWORD 'backend'"
for db in backend scheduler; do
  [ "$(admin "SELECT 1 FROM pg_database WHERE datname = '$db'")" = 1 ] || admin "CREATE DATABASE $db OWNER backend"
done

export PGPASSWORD=backend PGOPTIONS=--client-min-messages=warning
psql -q -v ON_ERROR_STOP=1 -h localhost -U backend -d backend -f schema.sql
psql -q -v ON_ERROR_STOP=1 -h localhost -U backend -d scheduler -f scheduler.sql
