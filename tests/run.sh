#!/usr/bin/env bash
# Builds and runs every test. Installs and starts PostgreSQL and MariaDB on loopback when missing,
# makes a test database and user on each, and hands their settings to the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
export AVALONIA_TELEMETRY_OPTOUT=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

if ! command -v pg_ctlcluster >/dev/null || ! command -v mariadbd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql mariadb-server >/dev/null
fi

pg=$(ls /etc/postgresql | sort -V | tail -n 1)
pg_ctlcluster "$pg" main status >/dev/null 2>&1 || pg_ctlcluster "$pg" main start
su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname = 'bookdb'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE bookdb LOGIN PASSWORD 'bookdb'\""
su postgres -c "psql -qtc \"SELECT 1 FROM pg_database WHERE datname = 'bookdb_test'\"" | grep -q 1 \
  || su postgres -c "createdb -O bookdb bookdb_test"

if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS bookdb_test; CREATE USER IF NOT EXISTS 'bookdb'@'127.0.0.1' IDENTIFIED BY 'bookdb';
  GRANT ALL ON bookdb_test.* TO 'bookdb'@'127.0.0.1'; FLUSH PRIVILEGES;"

export BOOKDB_TEST_PG="Host=127.0.0.1;Port=5432;Database=bookdb_test;Username=bookdb;Password=bookdb"
export BOOKDB_TEST_MYSQL="Server=127.0.0.1;Port=3306;Database=bookdb_test;User ID=bookdb;Password=bookdb"

dotnet build stubs/LookupServer -v q -nologo
dotnet build stubs/ReaderwareExport -v q -nologo
dotnet test tests/BookDB.Desktop.Tests "$@"
