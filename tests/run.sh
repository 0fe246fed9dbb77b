#!/usr/bin/env bash
# Installs MariaDB from Debian's packages if missing, starts it, loads db/songs.sql into a new Songs
# database and runs the tests (which load tests/Songs.Tests/testdata.sql before each test).
set -euo pipefail
cd "$(dirname "$0")/.."

if [ ! -x /usr/sbin/mariadbd ] && ! command -v mariadbd >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start

mariadb -u root <<'SQL'
DROP DATABASE IF EXISTS Songs;
CREATE DATABASE Songs CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'songs'@'127.0.0.1' IDENTIFIED BY 'songs';
GRANT ALL ON Songs.* TO 'songs'@'127.0.0.1';
SQL
mariadb -u root Songs < db/songs.sql

export SONGS_CONNECTION="Server=127.0.0.1;Port=3306;Database=Songs;Uid=songs;Pwd=songs;SSL Mode=None;Convert Zero Datetime=True;charset=utf8mb4;Connection Timeout=2;"
dotnet test tests/Songs.Tests
