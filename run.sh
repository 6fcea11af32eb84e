#!/bin/bash
# Installs what is missing, loads the database once, builds, and serves
# http://127.0.0.1:8080/SampleService.asmx until it is stopped. Run as root.
set -e
cd "$(dirname "$0")"
which fastcgi-mono-server4 nginx pg_ctlcluster > /dev/null ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-fastcgi-server4 nginx-light postgresql; }
service postgresql start
sql() { su postgres -c 'psql -Atq' <<< "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'northwind'")" ] || sql "CREATE ROLE northwind LOGIN PASSWORD 'northwind'"
if [ -z "$(sql "SELECT 1 FROM pg_database WHERE datname = 'northwind'")" ]; then
  sql "CREATE DATABASE northwind OWNER northwind"
  PGPASSWORD=northwind psql -h localhost -U northwind -q -v ON_ERROR_STOP=1 -f db/northwind.sql northwind
fi
dotnet build src
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 & pids=$!
nginx -p "$PWD" -c nginx.conf -g 'daemon off;' & pids="$pids $!"
trap "kill $pids" EXIT
trap exit INT TERM
wait
