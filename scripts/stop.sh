#!/usr/bin/env bash
# Stops what scripts/start.sh started.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
VAR="$ROOT/var"
[ -f "$VAR/nginx/nginx.pid" ] && kill "$(cat "$VAR/nginx/nginx.pid")" 2>/dev/null
for p in "$VAR"/*.pid; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null; rm -f "$p"; done
pkill -f "fastcgi-mono-server4.exe /applications=/:$ROOT" 2>/dev/null
sleep 1
exit 0
