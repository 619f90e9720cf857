#!/usr/bin/env bash
# Stops the SQL Server stand-in and PostgreSQL started by start-db.sh.
# Usage: stop-db.sh [DATA_DIR=/tmp/melnotor-pg]
DATA=${1:-/tmp/melnotor-pg}
if [ -f "$DATA/standin.pid" ]; then
  kill "$(cat "$DATA/standin.pid")" 2>/dev/null
  rm -f "$DATA/standin.pid"
fi
if [ -f "$DATA/pgdata/postmaster.pid" ]; then
  cmd="/usr/lib/postgresql/15/bin/pg_ctl -D '$DATA/pgdata' -m fast -w stop >/dev/null"
  if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$cmd"; else sh -c "$cmd"; fi
fi
echo "stopped"
