#!/usr/bin/env bash
# Installs and starts MariaDB (Debian's mariadb-server), then creates the database and user that
# src/_config/eform/setting.config names and loads src/MelvoZa/Form/Data/schema.sql into it, fresh.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb -uroot -e 'select 1' >/dev/null 2>&1; then
    service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
    for _ in $(seq 1 30); do mariadb -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -uroot <<'SQL'
DROP DATABASE IF EXISTS eform;
CREATE DATABASE eform CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'eform'@'localhost' IDENTIFIED BY 'eform';
CREATE USER IF NOT EXISTS 'eform'@'127.0.0.1' IDENTIFIED BY 'eform';
GRANT ALL PRIVILEGES ON eform.* TO 'eform'@'localhost';
GRANT ALL PRIVILEGES ON eform.* TO 'eform'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
if [ -f src/MelvoZa/Form/Data/schema.sql ]; then
    mariadb -uroot eform < src/MelvoZa/Form/Data/schema.sql
fi
