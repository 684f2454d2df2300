#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3307 with its own data folder (DCRBL_DB_DIR, /tmp/dcrbl-db unless set),
# unless it already answers, then (re)creates the database dcrbl, its TCP user and the schema.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
data=${DCRBL_DB_DIR:-/tmp/dcrbl-db}
sock=$data/mariadb.sock
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=socket >"$data/install.log"
  fi
  nohup mariadbd --user=root --datadir="$data" --port=3307 --bind-address=127.0.0.1 --socket="$sock" \
    --pid-file="$data/mariadb.pid" --log-error="$data/error.log" >/dev/null 2>&1 &
  for _ in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket="$sock" -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS dcrbl;
CREATE USER IF NOT EXISTS 'dcrbl'@'127.0.0.1' IDENTIFIED BY 'dcrbl';
GRANT ALL ON dcrbl.* TO 'dcrbl'@'127.0.0.1';
SQL
mariadb --socket="$sock" -u root dcrbl <"$root/src/Database/schema.sql"
echo "MariaDB answers on 127.0.0.1:3307 (socket $sock), database dcrbl loaded"
