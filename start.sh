#!/bin/bash
# Builds the site, loads the database and serves the page at http://127.0.0.1:8080/indexportfolio.aspx. Running it again does no harm.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q
service mariadb start
mysql < db/schema.sql
mkdir -p logs
pgrep -f "/applications=/:$PWD/src" > /dev/null || nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > logs/mono.log 2>&1 &
pgrep -f "nginx -p $PWD" > /dev/null || nginx -p "$PWD" -c "$PWD/nginx.conf"
for i in $(seq 60); do
    curl -sf -o /dev/null "http://127.0.0.1:8080/indexportfolio.aspx?Operation=4" && break
    sleep 1
done
echo "http://127.0.0.1:8080/indexportfolio.aspx"
