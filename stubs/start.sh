#!/usr/bin/env bash
# Builds SPBGCS and starts it under Xvfb, with the stand-ins, the way README.md describes: its
# registry is a copy of stubs/sample-registry (made once) in $SPBGCS_HOME/registry, its log root
# $SPBGCS_HOME/programdata.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
mkdir -p "$home/programdata"
[ -d "$home/registry" ] || cp -r "$repo/stubs/sample-registry" "$home/registry"
dotnet build "$repo/src/SPBGCS.csproj" -v q -nologo
export MONO_REGISTRY_PATH="$home/registry" programdata="$home/programdata"
exec "$repo/stubs/with-standins.sh" xvfb-run -a mono "$repo/src/bin/Debug/net48/SPBGCS.exe"
