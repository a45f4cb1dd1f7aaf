#!/usr/bin/env bash
# Stops the nginx and FastCGI servers that scripts/start.sh started.
run="$(cd "$(dirname "$0")/.." && pwd)/run"
for f in nginx.pid.rec fcgi.pid; do
  [ -f "$run/$f" ] && kill "$(cat "$run/$f")" 2>/dev/null
  rm -f "$run/$f"
done
pkill -f "fastcgi-mono-server4.exe --applications=/:$(dirname "$run")/" 2>/dev/null || true
exit 0
