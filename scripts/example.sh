#!/usr/bin/env bash
# Starts the example on this machine: loads the database anew with the example's data
# (example/data.sql), builds it and runs it under Mono, on $DISPLAY or else on a new Xvfb display.
# Usage: bash scripts/example.sh [LOGIN_NAME] [DOCUMENT_ID]   (defaults: jdoe 100)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/db.sh" >/dev/null
mariadb --socket="${DCRBL_DB_DIR:-/tmp/dcrbl-db}/mariadb.sock" -u root dcrbl <"$root/example/data.sql"
dotnet build "$root/example" -v q -nologo >/dev/null
exe=$root/example/bin/Debug/net48/Example.exe
if [ -n "${DISPLAY:-}" ]; then mono "$exe" "${1:-jdoe}" "${2:-100}"; else xvfb-run -a mono "$exe" "${1:-jdoe}" "${2:-100}"; fi
