#!/usr/bin/env bash
# Stops what start.sh started.
RUN_DIR="${ZENLELIN_RUN_DIR:-${TMPDIR:-/tmp}/zenlelin-web}"
[ -f "$RUN_DIR/nginx.pid" ] && nginx -c "$RUN_DIR/nginx.conf" -s stop
[ -f "$RUN_DIR/fastcgi.pid" ] && kill "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null
rm -f "$RUN_DIR/fastcgi.pid"
exit 0
