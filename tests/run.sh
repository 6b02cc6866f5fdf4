#!/bin/bash
# The test command: builds the solution, creates the scratch database polaris_test from
# db/schema.sql, runs every test under xvfb-run and ends with "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled
dotnet build Polaris.sln -nologo -v q || exit 1
TESTDB=${POLARIS_TEST_DB:-polaris_test}
bash db/create.sh "$TESTDB" || exit 1
export POLARIS_DB_HOST=127.0.0.1 POLARIS_DB_PORT=5432 POLARIS_DB_NAME=$TESTDB POLARIS_DB_USER=polaris POLARIS_DB_PASSWORD=polaris
RUNNER=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
OUT=$(mktemp)
# stubs/ptymodem: the serial-terminal stand-in is a pseudo-terminal, which Mono's SerialPort cannot
# open without it (the modem-line requests a pty refuses); preloaded into the test run only.
PRELOAD=""
if command -v gcc >/dev/null && gcc -shared -fPIC -O2 -o bin/ptymodem.so stubs/ptymodem/ptymodem.c -ldl; then PRELOAD="LD_PRELOAD=$PWD/bin/ptymodem.so"; fi
xvfb-run -a env $PRELOAD mono "$RUNNER" tests/Polaris.Tests/bin/Polaris.Tests.dll -noshadow -parallel none 2>&1 | tee "$OUT"
RC=$?
LINE=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$OUT" | tail -1)
TOTAL=$(echo "$LINE" | sed -E 's/.*Total: ([0-9]+).*/\1/')
ERR=$(echo "$LINE" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
FAILED=$(echo "$LINE" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
SKIPPED=$(echo "$LINE" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$LINE" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((TOTAL - FAILED - SKIPPED)) passed, $((FAILED + ERR)) failed"
[ "$RC" = 0 ] && [ "$FAILED" = 0 ] && [ "$ERR" = 0 ]
