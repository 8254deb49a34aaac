#!/usr/bin/env bash
# Stands in for IIS: builds if needed, creates the SQLite databases when missing, starts the
# e-signature stand-in, fastcgi-mono-server4 for src/ and nginx in front of it on 127.0.0.1:58381.
# Usage: bash stubs/start.sh        (start)
#        bash stubs/start.sh stop   (stop what it started, by pid)
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
mkdir -p "$RUN"

stop() {
    for name in nginx fastcgi esign; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop
sleep 1

[ -f "$ROOT/src/bin/QUADARIO.Security.Rest.dll" ] || dotnet build "$ROOT/src/Security.csproj" -v q
[ -f "$ROOT/stubs/ESignServer/bin/ESignServer.exe" ] || dotnet build "$ROOT/stubs/ESignServer/ESignServer.csproj" -v q
[ -f "$ROOT/stubs/SignIn/bin/SignIn.exe" ] || dotnet build "$ROOT/stubs/SignIn/SignIn.csproj" -v q
[ -f "$ROOT/src/App_Data/Security.db" ] || sqlite3 "$ROOT/src/App_Data/Security.db" < "$ROOT/src/App_Data/Security.sql"
[ -f "$ROOT/src/App_Data/HRM.db" ] || sqlite3 "$ROOT/src/App_Data/HRM.db" < "$ROOT/stubs/HRM.Domain/HRM.sql"

# FileHelper.DateTimeNow asks for the Windows zone id "SE Asia Standard Time", which Linux lacks.
mkdir -p "$RUN/zoneinfo"
cp -rs /usr/share/zoneinfo/. "$RUN/zoneinfo/" 2>/dev/null || true
ln -sf /usr/share/zoneinfo/Asia/Bangkok "$RUN/zoneinfo/SE Asia Standard Time"
export TZDIR="$RUN/zoneinfo"
export MONO_IOMAP=all

nohup mono "$ROOT/stubs/ESignServer/bin/ESignServer.exe" 58382 esign-local-key > "$RUN/esign.log" 2>&1 &
echo $! > "$RUN/esign.pid"

rm -f "$RUN/fastcgi.sock"
nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=unix:"$RUN/fastcgi.sock" /printlog > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"

sed -e "s#@RUN@#$RUN#g" -e "s#@FASTCGI@#$RUN/fastcgi.sock#g" "$ROOT/stubs/nginx.conf" > "$RUN/nginx.conf"
for i in $(seq 1 50); do [ -S "$RUN/fastcgi.sock" ] && break; sleep 0.2; done
chmod 666 "$RUN/fastcgi.sock" 2>/dev/null || true
nginx -c "$RUN/nginx.conf" -p "$RUN"
echo "Serving http://127.0.0.1:58381/api/v1/ (stop: bash stubs/start.sh stop)"
