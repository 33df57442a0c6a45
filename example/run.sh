#!/usr/bin/env bash
# Builds NAssess, lays out the example site with its bin/, and serves it on 127.0.0.1 through
# mono-fastcgi-server4 behind nginx, with a local SMTP sink. Ctrl-C stops all three.
#   PORT (8080): the web port; FCGI_PORT (9000) and SMTP_PORT (2525, as web.config says) the others;
#   SITE: where the site is laid out (default: a folder under /tmp; its App_Data keeps the database).
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${PORT:-8080} FCGI_PORT=${FCGI_PORT:-9000} SMTP_PORT=${SMTP_PORT:-2525}
SITE=${SITE:-${TMPDIR:-/tmp}/nassess-example}

dotnet build NAssess/NAssess.csproj -nologo -v q
mkdir -p "$SITE/bin" "$SITE/App_Data" "$SITE/nginx"
cp -r example/site/. "$SITE/"
cp NAssess/bin/Debug/net48/*.dll "$SITE/bin/"
sed -i "s/port=\"2525\"/port=\"$SMTP_PORT\"/" "$SITE/web.config"

for port in $PORT $FCGI_PORT $SMTP_PORT; do
	if (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; then echo "port $port is in use" >&2; exit 1; fi
done
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 130' INT TERM
/usr/bin/python3 -u -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" > "$SITE/smtp.log" 2>&1 & pids+=($!)
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT \
	/logfile="$SITE/fastcgi.log" > "$SITE/fastcgi.out" 2>&1 & pids+=($!)
cat > "$SITE/nginx/nginx.conf" <<CONF
daemon off;
pid $SITE/nginx/nginx.pid;
error_log $SITE/nginx/error.log;
events {}
http {
	access_log $SITE/nginx/access.log;
	client_body_temp_path $SITE/nginx; fastcgi_temp_path $SITE/nginx;
	server {
		listen 127.0.0.1:$PORT;
		root $SITE;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_index Default.aspx;
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
		}
	}
}
CONF
nginx -c "$SITE/nginx/nginx.conf" -p "$SITE/nginx" & pids+=($!)
until curl -s -o /dev/null "http://127.0.0.1:$PORT/"; do
	kill -0 "${pids[@]}" 2>/dev/null || { echo "a server did not start: see $SITE" >&2; exit 1; }
	sleep 0.3
done
echo "NAssess example: http://127.0.0.1:$PORT/   (site in $SITE; Ctrl-C stops it)"
wait -n
echo "a server stopped: see $SITE" >&2
exit 1
