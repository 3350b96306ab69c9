#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 on 127.0.0.1:55432 (data in a temporary folder), loads schema.sql
# and sample-data.sql into the database framesdk, and prints the connection string.
set -e
db=$(cd "$(dirname "$0")" && pwd)
bin=/usr/lib/postgresql/15/bin
data=${TMPDIR:-/tmp}/framesdk-pg
port=55432
[ -x $bin/initdb ] || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql postgresql-contrib; } >&2
# initdb refuses root: the server runs as postgres then.
pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ -f $data/postmaster.pid ] && pg $bin/pg_ctl -D $data -m immediate stop >&2 || true
rm -rf $data && mkdir -p $data
[ "$(id -u)" = 0 ] && chown postgres $data
pg $bin/initdb -D $data -U postgres --auth=trust >/dev/null
pg $bin/pg_ctl -D $data -l $data/log -o "-h 127.0.0.1 -p $port -k $data" -w start >&2
psql="psql -q -h 127.0.0.1 -p $port -U postgres -v ON_ERROR_STOP=1"
$psql -d postgres -c "create database framesdk" >&2
$psql -d framesdk -f $db/schema.sql -f $db/sample-data.sql >&2
echo "Host=127.0.0.1;Port=$port;Database=framesdk;Username=postgres"
