#!/bin/bash
# Builds the program, starts the SQL Server stand-in (with PostgreSQL), the GST provider and push stand-ins, and serves the program on
# 127.0.0.1 through the IIS stand-in. PIDs land in $RUN_DIR; stop.sh stops everything. "start.sh web" starts the
# program afresh alone (the stand-ins and the build already there).
set -e
cd "$(dirname "$0")"
export RUN_DIR=${RUN_DIR:-/tmp/melnotor-run} MONO_IOMAP=all
PORT=${PORT:-58080}
mkdir -p "$RUN_DIR"
if [ "$1" != web ]; then
    bash stubs/SqlServerStandIn/start-db.sh "$RUN_DIR/pg"
    dotnet build -nologo -v q -c Release stubs/PushStandIn/PushStandIn.csproj > "$RUN_DIR/push-build.log"
    nohup dotnet stubs/PushStandIn/bin/Release/net10.0/PushStandIn.dll --port 58091 > "$RUN_DIR/push.log" 2>&1 &
    echo $! > "$RUN_DIR/push.pid"
    dotnet build -nologo -v q MelnoTor.0/MelnoTor.0.csproj
    dotnet build -nologo -v q stubs/AspNetHost/AspNetHost.csproj
    dotnet build -nologo -v q stubs/GspStandIn/GspStandIn.csproj
    nohup dotnet stubs/GspStandIn/bin/Debug/net10.0/GspStandIn.dll --log "$RUN_DIR/gsp.log" > "$RUN_DIR/gsp.out" 2>&1 &
    echo $! > "$RUN_DIR/gsp.pid"
fi
cd MelnoTor.0
mkdir -p Uploads PDFPrint Logs Attachments
if [ -f "$RUN_DIR/web.pid" ]; then
    old=$(cat "$RUN_DIR/web.pid")
    kill "$old" 2>/dev/null || true
    while kill -0 "$old" 2>/dev/null; do sleep 0.1; done
fi
nohup mono ../stubs/AspNetHost/bin/AspNetHost.exe --root . --port "$PORT" > "$RUN_DIR/web.log" 2>&1 &
echo $! > "$RUN_DIR/web.pid"
for i in $(seq 1 60); do
    grep -q '^Serving' "$RUN_DIR/web.log" && break
    sleep 1
done
grep '^Serving' "$RUN_DIR/web.log" || { cat "$RUN_DIR/web.log"; exit 1; }
