#!/usr/bin/env bash
# Builds the site, starts MariaDB (own data folder under var/), loads db/schema.sql and db/seed.sql into a new
# database, starts the stand-in servers, fastcgi-mono-server4 and nginx on 127.0.0.1, and prints the base URL.
# Stop everything with scripts/stop.sh.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
SITE="$ROOT/src/BRIVINEX"
VAR="$ROOT/var"
PORT_WEB=8090 PORT_STUBS=8091 PORT_FCGI=9090 PORT_FCGI_STUBS=9091 PORT_DB=3307 PORT_SMTP=2525 PORT_SOCIOS=8093 PORT_CLICK=8092 PORT_S3=8094
mkdir -p "$VAR/log" "$VAR/nginx"
# the code names one folder both archivos\temp and Archivos\Temp (the same folder on Windows): links make it one here
mkdir -p "$SITE/archivos/temp"; [ -e "$SITE/Archivos" ] || ln -s archivos "$SITE/Archivos"; [ -e "$SITE/archivos/Temp" ] || ln -s temp "$SITE/archivos/Temp"
"$ROOT/scripts/stop.sh" >/dev/null 2>&1 || true

dotnet build "$SITE/BRIVINEX.csproj" -nologo -v q --disable-build-servers >"$VAR/log/build.log" 2>&1 || { cat "$VAR/log/build.log" >&2; exit 1; }

# MariaDB with its own data folder
if [ ! -d "$VAR/mysql/mysql" ]; then
  mariadb-install-db --no-defaults --datadir="$VAR/mysql" --user=root --auth-root-authentication-method=normal >"$VAR/log/mariadb-install.log" 2>&1
fi
mariadbd --no-defaults --datadir="$VAR/mysql" --port=$PORT_DB --bind-address=127.0.0.1 --socket="$VAR/mysql.sock" \
  --pid-file="$VAR/mysql.pid" --log-error="$VAR/log/mariadb.err" --lower-case-table-names=1 --user=root \
  --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
for i in $(seq 1 60); do mariadb-admin --no-defaults --socket="$VAR/mysql.sock" -uroot ping >/dev/null 2>&1 && break; sleep 0.5; done
SQL="mariadb --no-defaults --socket=$VAR/mysql.sock -uroot"
$SQL -e "DROP DATABASE IF EXISTS brivinex; CREATE DATABASE brivinex;
  CREATE USER IF NOT EXISTS 'brivinex'@'127.0.0.1' IDENTIFIED BY 'brivinex';
  GRANT ALL ON brivinex.* TO 'brivinex'@'127.0.0.1'; SET GLOBAL log_bin_trust_function_creators = 1;"
$SQL brivinex < "$ROOT/db/schema.sql"
$SQL brivinex < "$ROOT/db/seed.sql"

# stand-in servers: mail goes to Python's debugging SMTP server, which prints each message to var/log/smtp.log
# (-d also prints the envelope: sender and "recips:", the bcc among them)
nohup python3 -u -m smtpd -n -d -c DebuggingServer 127.0.0.1:$PORT_SMTP >"$VAR/log/smtp.log" 2>&1 </dev/null &
echo $! >"$VAR/smtp.pid"
# partner systems of the synchronisation and SELVIRO (stubs/socios/socios.py): stores what it gets in var/socios
rm -rf "$VAR/socios" "$VAR/sharepoint"; mkdir -p "$VAR/sharepoint"
# the app's drafts are named by visit ids of the database made anew above
rm -f "$SITE/plantillas/soporte/autoguardadoapp/"*.txt
nohup python3 -u "$ROOT/stubs/socios/socios.py" 127.0.0.1 $PORT_SOCIOS "$VAR/socios" >"$VAR/log/socios.log" 2>&1 </dev/null &
echo $! >"$VAR/socios.pid"
# Amazon S3 (and the STS that hands out temporary credentials): moto's server; the site's AWSSDK.S3 reaches it
# through AWS_ENDPOINT_URL_S3. The Click stand-in (stubs/click) answers the token call with moto's temporary
# credentials and records the confirmations it gets in var/log/click.jsonl.
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:$PORT_S3
nohup python3 -m moto.server -H 127.0.0.1 -p $PORT_S3 >"$VAR/log/moto.log" 2>&1 </dev/null &
echo $! >"$VAR/moto.pid"
for i in $(seq 1 60); do curl -s -o /dev/null "$AWS_ENDPOINT_URL_S3/" && break; sleep 0.5; done
curl -s -o /dev/null -X PUT "$AWS_ENDPOINT_URL_S3/click-brivinex"
rm -f "$VAR/log/click.jsonl"
nohup python3 -u "$ROOT/stubs/click/click_server.py" $PORT_CLICK "$VAR/log/click.jsonl" brivinex@click click click-brivinex us-east-1 \
  >"$VAR/log/click.log" 2>&1 </dev/null &
echo $! >"$VAR/click.pid"

# the site: fastcgi-mono-server4 behind nginx; its working folder is the site root
export MONO_IOMAP=all
cd "$SITE"
nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:$PORT_FCGI >"$VAR/log/fastcgi.log" 2>&1 </dev/null &
echo $! >"$VAR/fastcgi.pid"
# the SAMM web SOAP stand-in (stubs/servicios, served as /servicios on its own port); its bin/ is the main site's
# package assemblies
mkdir -p "$ROOT/stubs/servicios/bin"
cp "$SITE"/bin/*.dll "$ROOT/stubs/servicios/bin/" && rm -f "$ROOT/stubs/servicios/bin/BRIVINEX.dll"
nohup fastcgi-mono-server4 /applications=/servicios:"$ROOT/stubs/servicios"/ /socket=tcp:127.0.0.1:$PORT_FCGI_STUBS \
  >"$VAR/log/fastcgi-stubs.log" 2>&1 </dev/null &
echo $! >"$VAR/fastcgi-stubs.pid"
cd "$ROOT"
cat >"$VAR/nginx/nginx.conf" <<NGINX
worker_processes 1;
pid $VAR/nginx/nginx.pid;
error_log $VAR/log/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $VAR/log/nginx-access.log;
  client_body_temp_path $VAR/nginx/body; fastcgi_temp_path $VAR/nginx/fastcgi;
  proxy_temp_path $VAR/nginx/proxy; uwsgi_temp_path $VAR/nginx/uwsgi; scgi_temp_path $VAR/nginx/scgi;
  client_max_body_size 100m;
  fastcgi_read_timeout 300;
  server {
    listen 127.0.0.1:$PORT_WEB;
    root $SITE;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$PORT_FCGI;
    }
  }
  server {
    listen 127.0.0.1:$PORT_STUBS;
    root $ROOT/stubs;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$PORT_FCGI_STUBS;
    }
  }
}
NGINX
nginx -c "$VAR/nginx/nginx.conf" >>"$VAR/log/nginx-start.log" 2>&1 </dev/null

# first request compiles the application; wait until the API answers
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT_WEB/swagger/docs/v1" || true)
  [ "$code" = "200" ] && break; sleep 1
done
[ "$code" = "200" ] || { echo "site did not start (see $VAR/log)" >&2; exit 1; }
echo "http://127.0.0.1:$PORT_WEB/"
