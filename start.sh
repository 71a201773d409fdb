#!/usr/bin/env bash
# Starts the penalty web application: builds if needed, then runs Mono's FastCGI server for src/
# behind nginx on 127.0.0.1:PORT (first argument, default 8080) until stopped. The database
# (WELRIRIX_DB, default src/App_Data/welririx.db) is made from the schema and seed files when
# the site starts, if it is missing.
set -e
cd "$(dirname "$0")"
PORT=${1:-8080}
ROOT=$(pwd)/src
if [ ! -f src/bin/Welririx.Billing.dll ] || [ -n "$(find src stubs -name '*.cs' -newer src/bin/Welririx.Billing.dll | head -1)" ]; then
  dotnet build src/Welririx.Billing.csproj -nologo -v q
fi
RUN=$(mktemp -d)
export WELRIRIX_DB=${WELRIRIX_DB:-$ROOT/App_Data/welririx.db}
cat > "$RUN/nginx.conf" <<CONF
user root;
worker_processes 1;
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT;
    location = / { return 302 /applet.axd; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$RUN/fastcgi.sock;
    }
  }
}
CONF
fastcgi-mono-server4 --applications=/:"$ROOT" --socket=unix:"$RUN/fastcgi.sock" > "$RUN/fastcgi.log" 2>&1 &
FCGI=$!
trap 'kill $FCGI $NGINX 2>/dev/null; wait 2>/dev/null; rm -rf "$RUN"' EXIT INT TERM
for i in $(seq 50); do [ -S "$RUN/fastcgi.sock" ] && break; sleep 0.2; done
chmod 777 "$RUN/fastcgi.sock" 2>/dev/null || true
nginx -c "$RUN/nginx.conf" -p "$RUN" &
NGINX=$!
echo "Penalty module: http://127.0.0.1:$PORT/"
wait $NGINX
