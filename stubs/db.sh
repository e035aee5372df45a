#!/usr/bin/env bash
# Stand-in database: a private MariaDB in its Oracle mode (sql_mode=ORACLE), in place of the
# ERP's Oracle server. Its data stays in .run/mariadb (ignored by git) from one start to the
# next; the first start loads db/schema.sql and creates the two users that BaseCon connects as:
# the local one (settings USER/PWD, schema VELNOREL10) and the cloud one (BFB2C), whose name and
# DES-encrypted password (key: 8 zero bytes) stand in SYSTEMINFO row 420.
# Starts it unless it is running; listens on 127.0.0.1 and the port of the setting SERVER.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run/mariadb
sock=$run/mariadb.sock
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$root/example/App.config"; }
up() { mariadb-admin --socket="$sock" -u root ping >/dev/null 2>&1; }
up && exit 0

first=
if [ ! -d "$run/data/mysql" ]; then
  mkdir -p "$run"
  mariadb-install-db --no-defaults --user=root --datadir="$run/data" >"$run/install.log" 2>&1
  first=1
fi
setsid mariadbd --no-defaults --user=root --datadir="$run/data" --socket="$sock" \
  --pid-file="$run/mariadb.pid" --log-error="$run/error.log" --bind-address=127.0.0.1 \
  --port="$(setting SERVER | cut -d, -f2)" --skip-name-resolve --lower-case-table-names=1 \
  --sql-mode=ORACLE --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci </dev/null >/dev/null 2>&1 &
for _ in $(seq 120); do up && break; sleep 0.5; done
up || { echo "the stand-in database did not start: see $run/error.log" >&2; exit 1; }

if [ -n "$first" ]; then
  user=$(setting USER)
  mariadb --socket="$sock" -u root <<SQL
CREATE DATABASE VELNOREL10;
CREATE DATABASE BFB2C;
CREATE USER '$user'@'%' IDENTIFIED BY '$(setting PWD)';
GRANT ALL ON VELNOREL10.* TO '$user'@'%';
CREATE USER 'BFB2C'@'%' IDENTIFIED BY 'Bfb2c_2026';
GRANT ALL ON BFB2C.* TO 'BFB2C'@'%';
SQL
  mariadb --socket="$sock" -u root BFB2C <"$root/db/schema.sql"
  # x'f5d5…' is 'Bfb2c_2026', zero-padded, DES-ECB-encrypted with the zero key.
  mariadb --socket="$sock" -u root -e "INSERT INTO VELNOREL10.SYSTEMINFO (ID, MC, VAL, TM) VALUES (420, 'BFB2C', x'f5d57380b1f4a8b72efd062705bb01bb', 0)"
fi
