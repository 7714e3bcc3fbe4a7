#!/usr/bin/env bash
# Blob storage stand-in: starts Azurite 3.35.0 (npm; 3.36+ needs a newer Node than 20) on
# 127.0.0.1:PORT with its data in FOLDER, unless something listens there already, and makes the
# app's container with public read access (the app reads its config file and images anonymously).
# Usage: azurite.sh [port=10000] [folder=stubs/Servers/.data/azurite] [container=valnotec]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-10000}; dir=${2:-$here/.data/azurite}; container=${3:-valnotec}
up() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if ! up; then
  [ -x "$here/node_modules/.bin/azurite-blob" ] ||
    npm install --no-save --no-package-lock --no-audit --no-fund --prefix "$here" azurite@3.35.0 >/dev/null
  mkdir -p "$dir"
  nohup "$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$port" --location "$dir" \
    --silent --skipApiVersionCheck --loose --disableTelemetry >"$dir/azurite.log" 2>&1 &
  echo $! >"$dir/azurite.pid"
  for _ in $(seq 150); do up && break; sleep 0.1; done
fi
# Create Container, signed with SharedKey for Azurite's default account
account=devstoreaccount1
key=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==
date=$(LC_ALL=C TZ=GMT date '+%a, %d %b %Y %H:%M:%S GMT'); version=2021-08-06
headers="x-ms-blob-public-access:blob\nx-ms-date:$date\nx-ms-version:$version"
signature=$(printf "PUT\n\n\n\n\n\n\n\n\n\n\n\n$headers\n/$account/$account/$container\nrestype:container" |
  openssl dgst -sha256 -mac HMAC -macopt "hexkey:$(printf %s "$key" | base64 -d | od -An -tx1 | tr -d ' \n')" -binary | base64 -w0)
code=$(curl -s -o /dev/null -w '%{http_code}' -X PUT "http://127.0.0.1:$port/$account/$container?restype=container" \
  -H "x-ms-blob-public-access: blob" -H "x-ms-date: $date" -H "x-ms-version: $version" \
  -H "Authorization: SharedKey $account:$signature" -H "Content-Length: 0")
case $code in 201|409) ;; *) echo "azurite.sh: creating container $container answered HTTP $code" >&2; exit 1 ;; esac
