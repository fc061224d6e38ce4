#!/usr/bin/env bash
# Runs a command with the stand-ins of stubs/ ready, as root: README.md's test and start commands use
# it. It starts the Office 365 stand-in on 127.0.0.1:443 with $SPBGCS_OFFICE365_DATA (default
# stubs/office365-data) and the SQL Server stand-in on 127.0.0.1:${SPBGCS_SQL_PORT:-14330} with
# $SPBGCS_HOME/sql (the sample tenant's audit database), and runs the command in a private mount
# namespace whose /etc/hosts maps the stand-in's host names to 127.0.0.1. The stand-ins stop when the
# command ends.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
dotnet "$repo/stubs/Office365/bin/Debug/net10.0/Office365.dll" "${SPBGCS_OFFICE365_DATA:-$repo/stubs/office365-data}" \
  "$home/tls/server.crt" "$home/tls/server.key" &
office365=$!
dotnet "$repo/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "${SPBGCS_SQL_PORT:-14330}" "$home/sql" >/dev/null &
sqlserver=$!
trap 'kill $office365 $sqlserver 2>/dev/null' EXIT
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done
unshare --mount bash -c 'mount --bind "$0" /etc/hosts && "$@"' "$home/hosts" "$@"
