#!/usr/bin/env bash
# Starts the stand-ins on this machine: the stub REST server (stubs/Server) on 127.0.0.1:5080 and
# the stand-in host (stubs/Host, the app's components in place of MAUI's BlazorWebView) on
# 127.0.0.1:5000, then prints the address to open. Ctrl-C stops both.
#   PARKINGGIS_DATA  the stand-in device's app-data folder (default: .data in the repo root)
set -euo pipefail

cd "$(dirname "$0")/.."
ROOT="$PWD"
SERVER_URL="http://127.0.0.1:5080"
HOST_URL="http://127.0.0.1:5000"

export PARKINGGIS_API="$SERVER_URL/"
export PARKINGGIS_DATA="${PARKINGGIS_DATA:-$ROOT/.data}"
mkdir -p "$PARKINGGIS_DATA"

for url in "$SERVER_URL" "$HOST_URL"; do
    if curl -s -o /dev/null --max-time 2 "$url/"; then
        echo "Something already answers on $url; stop it first." >&2
        exit 1
    fi
done

dotnet build stubs/Server/Server.csproj -nologo -v quiet
dotnet build stubs/Host/Host.csproj -nologo -v quiet

SERVER_PID=""
HOST_PID=""
stop() {
    trap - EXIT INT TERM
    for pid in $HOST_PID $SERVER_PID; do
        kill "$pid" 2>/dev/null || true
    done
    for pid in $HOST_PID $SERVER_PID; do
        wait "$pid" 2>/dev/null || true
    done
}
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

(cd stubs/Server/bin/Debug/net10.0 && exec dotnet Server.dll --urls "$SERVER_URL") &
SERVER_PID=$!
(cd stubs/Host/bin/Debug/net10.0 && exec dotnet Host.dll --urls "$HOST_URL") &
HOST_PID=$!

# Up when they answer with any HTTP status (the server answers 401 without a token).
wait_for() {
    local url=$1 pid=$2
    for _ in $(seq 1 120); do
        if ! kill -0 "$pid" 2>/dev/null; then
            echo "The process for $url ended before answering." >&2
            exit 1
        fi
        if [ "$(curl -s -o /dev/null -w '%{http_code}' --max-time 2 "$url" || true)" != "000" ]; then
            return 0
        fi
        sleep 0.5
    done
    echo "$url did not answer within 60 s." >&2
    exit 1
}
wait_for "$SERVER_URL/" "$SERVER_PID"
wait_for "$HOST_URL/" "$HOST_PID"

echo
echo "Open $HOST_URL/ (login admin / admin123)"
echo "(server $SERVER_URL, app data $PARKINGGIS_DATA; Ctrl-C stops both)"

# Stay until either one ends or Ctrl-C.
wait -n "$SERVER_PID" "$HOST_PID" || true
