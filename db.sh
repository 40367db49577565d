#!/usr/bin/env bash
# Starts Debian's MariaDB on 127.0.0.1:3307 with a data folder of its own (for the MySQL tests),
# with the test user zalvaro/zalvaro and the empty database zalvaro_test.
set -eu
dpkg -s mariadb-server >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null; }
dir=/tmp/zalvaro-db
if ! mariadb -S $dir/sock -e "select 1" >/dev/null 2>&1; then
  if [ ! -d $dir/mysql ]; then
    mkdir -p $dir && mariadb-install-db --user=root --datadir=$dir >/dev/null
  fi
  (mariadbd --user=root --datadir=$dir --socket=$dir/sock --port=3307 --bind-address=127.0.0.1 >$dir/log 2>&1 &)
  for i in $(seq 50); do mariadb -S $dir/sock -e "select 1" >/dev/null 2>&1 && break; sleep 0.2; done
fi
mariadb -S $dir/sock -e "CREATE USER IF NOT EXISTS 'zalvaro'@'127.0.0.1' IDENTIFIED BY 'zalvaro';
  GRANT ALL ON zalvaro_test.* TO 'zalvaro'@'127.0.0.1'; CREATE DATABASE IF NOT EXISTS zalvaro_test CHARACTER SET utf8mb4;"
