#!/usr/bin/env bash
# Makes a local CA and a server certificate for 127.0.0.1, 127.0.0.2-20 (the tests' ERP addresses) and localhost
# (for the server stand-ins),
# and trusts the CA in the system store, so the app's own check (SslPolicyErrors.None) passes.
# Idempotent: does nothing when the certificate is there and its CA is trusted.
# Usage: certs.sh [folder]   (default: stubs/Servers/.certs)
set -euo pipefail
dir="$(mkdir -p "${1:-$(dirname "$0")/.certs}" && cd "${1:-$(dirname "$0")/.certs}" && pwd)"
trusted=/usr/local/share/ca-certificates/ralrivio-$(printf %s "$dir" | md5sum | cut -c1-8).crt
if [ -f "$dir/server.crt" ] && [ -f "$dir/server.key" ] && [ -f "$trusted" ] \
   && openssl verify -CAfile "$trusted" "$dir/server.crt" >/dev/null 2>&1 \
   && openssl x509 -noout -text -in "$dir/server.crt" | grep -q "IP Address:127.0.0.20"; then
  exit 0
fi
if [ ! -f "$dir/ca.key" ] || [ ! -f "$dir/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=RalriVio local CA" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
fi
cp "$dir/ca.crt" "$trusted"
update-ca-certificates >/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
printf 'subjectAltName=IP:127.0.0.1,%s,DNS:localhost\n' "$(seq -f 'IP:127.0.0.%g' -s, 2 20)" > "$dir/server.ext"
printf 'basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' >> "$dir/server.ext"
openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial \
  -days 825 -extfile "$dir/server.ext" -out "$dir/server.crt" 2>/dev/null
rm -f "$dir/server.csr" "$dir/server.ext"
