#!/usr/bin/env bash
# Stand-in for SQL Server: installs MariaDB when missing, starts it on this machine and creates the
# database dbo (SQL Server's default schema), the program's user and getdate(). Safe to run again.
set -e
if ! command -v mariadbd >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mariadbd --user=mysql >/dev/null 2>&1 &)
    for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<'SQL'
create database if not exists dbo;
create user if not exists 'paa'@'localhost' identified by 'paa';
grant all on dbo.* to 'paa'@'localhost';
create function if not exists dbo.getdate() returns datetime not deterministic return now();
SQL
