#!/usr/bin/env bash
# Sourced by the scripts beside it: makes ready, once, what the program and its tests need from
# outside: PowerShell 7 (the NuGet tool "PowerShell") in .tools/ for the PowerShell engine stand-in.
repo=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
home=${SPBGCS_HOME:-/tmp/spbgcs}
mkdir -p "$home"
[ -x "$repo/.tools/pwsh" ] || dotnet tool install PowerShell --version 7.6.10 --tool-path "$repo/.tools" >/dev/null
export PATH="$repo/.tools:$PATH"
