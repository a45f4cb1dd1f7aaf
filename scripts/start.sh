#!/usr/bin/env bash
# Starts the site on 127.0.0.1: Firebird, then the Mono FastCGI server and nginx in front of it.
# Builds first if the web application was not built. Prints the address. Stop with scripts/stop.sh.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
web="$root/001_EvbeRix/src"
run="$root/run"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9091}"
bash "$root/scripts/install.sh" >/dev/null
# The folder of the "Local" connection (Web.config) holds CONFIG.FDB and the company databases.
datos=$(sed -n 's/.*Conexion.Local" value=".*Carpeta=\([^;"]*\).*/\1/p' "$web/Web.config")
SUDO=""; [ "$(id -u)" = 0 ] || SUDO="sudo"
$SUDO mkdir -p "$datos" && $SUDO chown firebird:firebird "$datos" 2>/dev/null || true
[ -f "$web/bin/EvbeRix.dll" ] || bash "$root/scripts/build.sh"
bash "$root/scripts/stop.sh" >/dev/null 2>&1 || true
mkdir -p "$run/nginx-tmp" "$web/Temporal"
cat > "$run/nginx.conf" <<NGINX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log warn;
events { worker_connections 1024; }
http {
  access_log off;
  client_max_body_size 50m;
  client_body_temp_path $run/nginx-tmp/body;
  fastcgi_temp_path $run/nginx-tmp/fcgi;
  proxy_temp_path $run/nginx-tmp/proxy;
  uwsgi_temp_path $run/nginx-tmp/uwsgi;
  scgi_temp_path $run/nginx-tmp/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
NGINX
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$web/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
nohup fastcgi-mono-server4 --applications=/:"$web" --socket=tcp:127.0.0.1:$FCGI_PORT > "$run/fcgi.log" 2>&1 &
echo $! > "$run/fcgi.pid"
nohup nginx -c "$run/nginx.conf" -g 'daemon off;' > "$run/nginx.out" 2>&1 &
echo $! > "$run/nginx.pid.rec"
url="http://127.0.0.1:$PORT"
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "$url/Login/IndexM" || true)
  [ "$code" = 200 ] && break
  sleep 1
done
[ "$code" = 200 ] || { echo "the site did not start (HTTP $code); see $run/fcgi.log" >&2; exit 1; }
echo "EvbeRix: $url"
