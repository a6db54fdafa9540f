#!/usr/bin/env bash
# Builds the site and its stand-ins and runs them on 127.0.0.1.
#   ./run.sh start   build, start the stand-ins and the site, print its address
#   ./run.sh stop    stop what start started
#   ./run.sh test    build, start everything, run the tests, stop
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
state=$root/.run
SITE_PORT=${SITE_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=$(grep -oP 'Data Source=127\.0\.0\.1,\K[0-9]+' "$root/src/Web.config" | head -1)
GATEWAY_PORT=18080   # the gateway addresses in src/Web.config name this port

build() {
    dotnet build "$root/src/JaldeTra.csproj" -nologo -v q
    dotnet build "$root/stubs/Gateway/Gateway.csproj" -nologo -v q
    dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -nologo -v q
}

wait_port() {
    for _ in $(seq 1 120); do
        (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.5
    done
    echo "port $1 did not open" >&2
    return 1
}

start() {
    mkdir -p "$state" "$root/src/App_Data/Logs"
    dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" --port "$SQL_PORT" --data "$root/src/App_Data" > "$state/sqlserver.log" 2>&1 &
    echo $! > "$state/sqlserver.pid"
    dotnet "$root/stubs/Gateway/bin/Debug/net10.0/Gateway.dll" --port "$GATEWAY_PORT" > "$state/gateway.log" 2>&1 &
    echo $! > "$state/gateway.pid"
    fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$state/fastcgi.log" 2>&1 &
    echo $! > "$state/fastcgi.pid"
    sed -e "s|@STATE@|$state|g" -e "s|@ROOT@|$root|g" -e "s|@SITE_PORT@|$SITE_PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" \
        "$root/host/nginx.conf" > "$state/nginx.conf"
    nginx -c "$state/nginx.conf" -p "$state"
    wait_port "$FCGI_PORT"
    wait_port "$GATEWAY_PORT"
    wait_port "$SQL_PORT"
    curl -s -o /dev/null --max-time 120 "http://127.0.0.1:$SITE_PORT/CustomerService/FAQ" || true
    echo "Site: http://127.0.0.1:$SITE_PORT/"
}

stop() {
    [ -f "$state/nginx.pid" ] && nginx -c "$state/nginx.conf" -p "$state" -s quit 2>/dev/null || true
    for name in fastcgi sqlserver gateway; do
        [ -f "$state/$name.pid" ] && kill "$(cat "$state/$name.pid")" 2>/dev/null || true
        rm -f "$state/$name.pid"
    done
}

case "${1:-}" in
    start) build; start ;;
    stop) stop ;;
    test)
        build
        trap stop EXIT
        start
        SITE_URL="http://127.0.0.1:$SITE_PORT" SQL_PORT="$SQL_PORT" SITE_LOG="$root/src/App_Data/Logs/site.log" dotnet test "$root/tests/Tests.csproj" -nologo
        ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
