#!/usr/bin/env bash
# Starts PostgreSQL 15 and the SQL Server stand-in in front of it (for development and tests).
# Usage: start-db.sh [DATA_DIR=/tmp/melnotor-pg] [PG_PORT=55432] [TDS_PORT=51433]
set -euo pipefail
DATA=${1:-/tmp/melnotor-pg} PG_PORT=${2:-55432} TDS_PORT=${3:-51433}
PGBIN=/usr/lib/postgresql/15/bin
HERE=$(cd "$(dirname "$0")" && pwd)
as_postgres() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$1"; else sh -c "$1"; fi; }
alive() { [ -f "$1" ] && kill -0 "$(head -1 "$1")" 2>/dev/null; }

mkdir -p "$DATA"
[ "$(id -u)" = 0 ] && chown postgres:postgres "$DATA"
chmod 700 "$DATA"
if [ ! -f "$DATA/pgdata/PG_VERSION" ]; then
  as_postgres "$PGBIN/initdb -D '$DATA/pgdata' -U postgres --auth=trust -E UTF8 >'$DATA/initdb.log' 2>&1"
fi
if ! alive "$DATA/pgdata/postmaster.pid"; then
  as_postgres "$PGBIN/pg_ctl -D '$DATA/pgdata' -l '$DATA/postgres.log' -w -t 60 \
    -o \"-h 127.0.0.1 -p $PG_PORT -k '$DATA'\" start >/dev/null"
fi
"$PGBIN/pg_isready" -q -h 127.0.0.1 -p "$PG_PORT" -t 30

if ! alive "$DATA/standin.pid"; then
  dotnet build "$HERE/SqlServerStandIn.csproj" -c Release -nologo -v q >"$DATA/standin-build.log" 2>&1 \
    || { cat "$DATA/standin-build.log"; exit 1; }
  nohup dotnet "$HERE/bin/Release/net10.0/SqlServerStandIn.dll" --port "$TDS_PORT" \
    --pg "Host=127.0.0.1;Port=$PG_PORT;Username=postgres" >"$DATA/standin.log" 2>&1 &
  echo $! >"$DATA/standin.pid"
fi
for _ in $(seq 150); do
  (exec 3<>"/dev/tcp/127.0.0.1/$TDS_PORT") 2>/dev/null && { echo "PostgreSQL on 127.0.0.1:$PG_PORT, SQL Server stand-in on 127.0.0.1:$TDS_PORT"; exit 0; }
  alive "$DATA/standin.pid" || break
  sleep 0.2
done
echo "the stand-in did not start; see $DATA/standin.log" >&2
cat "$DATA/standin.log" >&2
exit 1
