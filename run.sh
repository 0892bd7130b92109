#!/bin/sh
# Starts the module: builds src/ if needed, runs fastcgi-mono-server4 for src/ and nginx on
# 127.0.0.1 in front of it (its own config in a temp dir), prints the address, stops both on
# Ctrl-C. Ports: PORT (http, default 8080) and FCGI_PORT (default 9000).
set -e
REPO="$(cd "$(dirname "$0")" && pwd)"
SRC="$REPO/src"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9000}"

if [ ! -f "$SRC/bin/Welririx.CDR.CodeEnforcement.dll" ] || [ ! -f "$SRC/bin/Welririx.dll" ] \
	|| [ -n "$(find "$SRC" "$REPO/stubs" -name '*.cs' -newer "$SRC/bin/Welririx.CDR.CodeEnforcement.dll" -not -path '*/obj/*' | head -n 1)" ]; then
	echo "Building..."
	dotnet build "$SRC" -nologo -v q
fi

TMP="$(mktemp -d /tmp/welririx-run.XXXXXX)"
mkdir -p "$TMP/body" "$TMP/fastcgi" "$TMP/proxy" "$TMP/uwsgi" "$TMP/scgi"
cat > "$TMP/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $TMP/nginx.pid;
error_log $TMP/nginx-error.log;
events { worker_connections 64; }
http {
	access_log $TMP/nginx-access.log;
	client_body_temp_path $TMP/body;
	fastcgi_temp_path $TMP/fastcgi;
	proxy_temp_path $TMP/proxy;
	uwsgi_temp_path $TMP/uwsgi;
	scgi_temp_path $TMP/scgi;
	include /etc/nginx/mime.types;
	server {
		listen 127.0.0.1:$PORT;
		server_name localhost;
		root $SRC;
		location = / { return 302 /Default.aspx; }
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_index Default.aspx;
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
		}
	}
}
CONF

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$SRC" /socket=tcp:127.0.0.1:"$FCGI_PORT" /printlog=false > "$TMP/fastcgi.log" 2>&1 &
FCGI_PID=$!
nginx -c "$TMP/nginx.conf" -p "$TMP" > "$TMP/nginx.log" 2>&1 &
NGINX_PID=$!

stop() {
	trap - INT TERM EXIT
	kill "$NGINX_PID" 2>/dev/null || true
	kill "$FCGI_PID" 2>/dev/null || true
	wait "$NGINX_PID" 2>/dev/null || true
	wait "$FCGI_PID" 2>/dev/null || true
	rm -rf "$TMP"
	echo "Stopped."
}
trap stop INT TERM EXIT

echo "Code Enforcement module: http://127.0.0.1:$PORT/Default.aspx  (logs in $TMP; Ctrl-C stops)"
wait "$FCGI_PID"
