#!/usr/bin/env bash
# On a clean checkout: installs what is missing (Mono, MariaDB, Xvfb), starts the database,
# builds and runs all tests under an X display.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v mariadbd >/dev/null || missing="$missing mariadb-server"
command -v xvfb-run >/dev/null || missing="$missing xvfb"
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
bash "$root/scripts/db.sh"
cd "$root"
xvfb-run -a dotnet test tests/DCRBL.Tests
