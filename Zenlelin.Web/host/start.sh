#!/usr/bin/env bash
# Starts the back end at http://127.0.0.1:$ZENLELIN_PORT/ (8080 when unset): fastcgi-mono-server4
# runs the web application of the folder above, nginx serves it. Build it first
# (dotnet build Zenlelin.Web/Zenlelin.Web.csproj); stop it with stop.sh.
# The services find their root as the folder "Monitors AnyWhere" above the application, as installed
# (Web.Server beside Web.Client), so the application is served through a link in that layout.
set -euo pipefail
HOST_DIR="$(cd "$(dirname "$0")" && pwd)"
APP_DIR="$(dirname "$HOST_DIR")"
RUN_DIR="${ZENLELIN_RUN_DIR:-${TMPDIR:-/tmp}/zenlelin-web}"
PORT="${ZENLELIN_PORT:-8080}"
FASTCGI="${ZENLELIN_FASTCGI_PORT:-9081}"
mkdir -p "$RUN_DIR/Monitors AnyWhere"
ln -sfn "$APP_DIR" "$RUN_DIR/Monitors AnyWhere/Web.Server"
APP_DIR="$RUN_DIR/Monitors AnyWhere/Web.Server"
sed -e "s|@RUN@|$RUN_DIR|g" -e "s|@APP@|$APP_DIR|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI@|$FASTCGI|g" \
    "$HOST_DIR/nginx.conf" > "$RUN_DIR/nginx.conf"
(cd "$APP_DIR" && MONO_IOMAP=all exec fastcgi-mono-server4 /applications=/:"$APP_DIR" \
    /socket=tcp:127.0.0.1:"$FASTCGI" /logfile="$RUN_DIR/fastcgi.log" /loglevels=Standard \
    > "$RUN_DIR/fastcgi.out" 2>&1 < /dev/null) &
echo $! > "$RUN_DIR/fastcgi.pid"
nginx -c "$RUN_DIR/nginx.conf"
# The first request compiles Global.asax and runs Application_Start.
for _ in $(seq 60); do
    if curl -s -o /dev/null "http://127.0.0.1:$PORT/signalr/negotiate"; then
        echo "Back end at http://127.0.0.1:$PORT/ (logs in $RUN_DIR and $APP_DIR/logs)"
        exit 0
    fi
    sleep 1
done
echo "The back end did not answer; see $RUN_DIR/fastcgi.out" >&2
exit 1
