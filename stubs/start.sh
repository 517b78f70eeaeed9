#!/usr/bin/env bash
# Starts the app on the Device (the phone stand-in) with the Servers stand-in behind the proxy
# setting: builds both, starts the Servers on a free port, runs the Device with HTTPS_PROXY and
# SSL_CERT_FILE pointing at them, and stops the Servers when the Device ends.
# Commands are read from standard input (typed, or piped: printf 'tap Internal\nquit\n' | bash stubs/start.sh).
# The phone's data folder is $TRADECENSUS_DEVICE_DIR (default ./device), the Servers' ./servers-data
# (log in ./servers.log).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
export TRADECENSUS_DEVICE_DIR="$(realpath -m "${TRADECENSUS_DEVICE_DIR:-device}")"
data="$(realpath -m "${TRADECENSUS_SERVERS_DIR:-servers-data}")"
log="$(dirname "$data")/servers.log"

build() {
  local out
  if ! out="$(dotnet build "$1" -v q -nologo 2>&1)"; then
    echo "$out" | grep -E " error |rror\(s\)" | sort -u >&2
    exit 1
  fi
}
echo "building..." >&2
build "$root/stubs/Servers/TradeCensus.Servers.csproj"
build "$root/stubs/Device/TradeCensus.Device.csproj"

dotnet "$root/stubs/Servers/bin/Debug/net10.0/TradeCensus.Servers.dll" --port 0 --data "$data" >"$log" 2>&1 &
servers=$!
trap 'kill "$servers" 2>/dev/null; wait "$servers" 2>/dev/null || true' EXIT

for _ in $(seq 1 300); do
  if grep -q '^PORT ' "$log" 2>/dev/null || ! kill -0 "$servers" 2>/dev/null; then break; fi
  sleep 0.1
done
port="$(sed -n 's/^PORT //p' "$log" | head -1)"
ca="$(sed -n 's/^CA //p' "$log" | head -1)"
if [ -z "$port" ] || [ -z "$ca" ]; then
  echo "the Servers did not start; see $log" >&2
  exit 1
fi
echo "Servers on 127.0.0.1:$port (CA $ca, log $log)" >&2

HTTPS_PROXY="http://127.0.0.1:$port" SSL_CERT_FILE="$ca" \
  dotnet "$root/stubs/Device/bin/Debug/net10.0/TradeCensus.Device.dll"
