#!/usr/bin/env bash
# Builds and starts dorvenex on 127.0.0.1: the SQL Server stand-in (stubs/SqlServerStandIn) with a
# database made afresh from 001_dorvenex/db/schema.sql (and any T-SQL data file named here), then
# fastcgi-mono-server4 and nginx. "start.sh stop" stops them.
set -e
cd "$(dirname "$0")"
mkdir -p .run
for p in nginx fastcgi standin; do
	[ -f .run/$p.pid ] && kill "$(cat .run/$p.pid)" 2>/dev/null || true
	rm -f .run/$p.pid
done
[ "$1" = stop ] && exit 0
dotnet build -v q -nologo 001_dorvenex/dorvenex.csproj > .run/build.log || { cat .run/build.log; exit 1; }
dotnet build -v q -nologo stubs/SqlServerStandIn > .run/build-standin.log || { cat .run/build-standin.log; exit 1; }
rm -f .run/dorvenex.db
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 14330 .run/dorvenex.db 001_dorvenex/db/schema.sql "$@" > .run/standin.log 2>&1 &
echo $! > .run/standin.pid
until grep -q "stand-in on" .run/standin.log; do
	kill -0 "$(cat .run/standin.pid)" 2>/dev/null || { cat .run/standin.log; exit 1; }
	sleep 0.2
done
fastcgi-mono-server4 /applications=/:"$PWD/001_dorvenex/src" /socket=tcp:127.0.0.1:9088 > .run/fastcgi.log 2>&1 &
echo $! > .run/fastcgi.pid
nginx -p "$PWD/" -c host/nginx.conf &
echo $! > .run/nginx.pid
echo "dorvenex: http://127.0.0.1:8088/"
