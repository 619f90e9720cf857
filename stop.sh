#!/bin/bash
# Stops what start.sh started.
cd "$(dirname "$0")"
RUN_DIR=${RUN_DIR:-/tmp/melnotor-run}
[ -f "$RUN_DIR/web.pid" ] && kill "$(cat "$RUN_DIR/web.pid")" 2>/dev/null && rm -f "$RUN_DIR/web.pid"
[ -f "$RUN_DIR/gsp.pid" ] && kill "$(cat "$RUN_DIR/gsp.pid")" 2>/dev/null && rm -f "$RUN_DIR/gsp.pid"
bash stubs/SqlServerStandIn/stop-db.sh "$RUN_DIR/pg"
[ -f "$RUN_DIR/push.pid" ] && kill "$(cat "$RUN_DIR/push.pid")" 2>/dev/null && rm -f "$RUN_DIR/push.pid"
exit 0
