#!/bin/bash
# Starts the program with its stand-ins, runs the tests against it, stops everything.
cd "$(dirname "$0")"
export RUN_DIR=${RUN_DIR:-/tmp/melnotor-run}
bash stop.sh > /dev/null 2>&1
bash start.sh || exit 1
MONO_IOMAP=all dotnet test tests/MelnoTor.Tests/MelnoTor.Tests.csproj "$@"
rc=$?
bash stop.sh
exit $rc
