#!/usr/bin/env bash
# Sourced by the scripts beside it: makes ready, once per $SPBGCS_HOME, what the program and its
# tests need from outside:
# - PowerShell 7 (the NuGet tool "PowerShell") in .tools/, for the PowerShell engine stand-in;
# - a CA and a server certificate for the host names of the Office 365 stand-in (openssl), the CA
#   trusted by Mono (cert-sync --user) and, through SSL_CERT_FILE, by pwsh;
# - a hosts file mapping those names to 127.0.0.1, which with-standins.sh mounts over /etc/hosts in
#   a private mount namespace (the machine's /etc/hosts stays as it is);
# - the stand-ins (Office 365, SQL Server), built.
repo=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
home=${SPBGCS_HOME:-/tmp/spbgcs}
names="login.windows.net login.microsoftonline.com manage.office.com manage-gcc.office.com manage.office365.us protection.apps.mil graph.microsoft.com"
mkdir -p "$home/tls"
[ -x "$repo/.tools/pwsh" ] || dotnet tool install PowerShell --version 7.6.10 --tool-path "$repo/.tools" >/dev/null
export PATH="$repo/.tools:$PATH"

tls="$home/tls"
if [ ! -f "$tls/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SPBGCS stand-in CA $(date +%s%N)" \
    -keyout "$tls/ca.key" -out "$tls/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=login.windows.net" -keyout "$tls/server.key" -out "$tls/server.csr" 2>/dev/null
  printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\n' "$(printf 'DNS:%s,' $names | sed 's/,$//')" > "$tls/server.ext"
  openssl x509 -req -in "$tls/server.csr" -CA "$tls/ca.crt" -CAkey "$tls/ca.key" -CAcreateserial -days 3650 \
    -extfile "$tls/server.ext" -out "$tls/server.crt" 2>/dev/null
  cat /etc/ssl/certs/ca-certificates.crt "$tls/ca.crt" > "$tls/bundle.crt"
fi
# Each CA has a name of its own: Mono's store keeps a certificate under its name's hash.
cert-sync --quiet --user "$tls/ca.crt" >/dev/null
export SSL_CERT_FILE="$tls/bundle.crt"

{ cat /etc/hosts; echo "127.0.0.1 $names"; } > "$home/hosts"

dotnet build "$repo/stubs/Office365/Office365.csproj" -v q -nologo >/dev/null
dotnet build "$repo/stubs/SqlServer/SqlServer.csproj" -v q -nologo >/dev/null
