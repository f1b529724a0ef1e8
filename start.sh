#!/usr/bin/env bash
# Compila e inicia o dorvenex em 127.0.0.1: o substituto do SQL Server (stubs/SqlServerStandIn) com o
# banco criado de novo a partir de dorvenex/db/schema.sql (e dos arquivos T-SQL de dados passados aqui),
# depois fastcgi-mono-server4 e nginx. "start.sh stop" os encerra.
set -e
cd "$(dirname "$0")"
mkdir -p .run
for p in nginx fastcgi standin; do
	[ -f .run/$p.pid ] && kill "$(cat .run/$p.pid)" 2>/dev/null || true
	rm -f .run/$p.pid
done
[ "$1" = stop ] && exit 0
for projeto in dorvenex/dorvenex.csproj PersistDataLayer/exemplo stubs/SqlServerStandIn; do
	dotnet build -v q -nologo $projeto > .run/build.log || { cat .run/build.log; exit 1; }
done
rm -f .run/dorvenex.db
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 14330 .run/dorvenex.db dorvenex/db/schema.sql "$@" > .run/standin.log 2>&1 &
echo $! > .run/standin.pid
until grep -q "stand-in on" .run/standin.log; do
	kill -0 "$(cat .run/standin.pid)" 2>/dev/null || { cat .run/standin.log; exit 1; }
	sleep 0.2
done
fastcgi-mono-server4 /applications=/:"$PWD/dorvenex/src" /socket=tcp:127.0.0.1:9088 > .run/fastcgi.log 2>&1 &
echo $! > .run/fastcgi.pid
nginx -p "$PWD/" -c host/nginx.conf &
echo $! > .run/nginx.pid
# a primeira requisição compila as páginas: espera por ela
for i in $(seq 120); do
	curl -sf -o /dev/null http://127.0.0.1:8088/Versao.aspx && break
	sleep 1
done
echo "dorvenex: http://127.0.0.1:8088/"
