#!/usr/bin/env bash
# Runs a command with the stand-ins of stubs/ ready: README.md's test and start commands use it.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
"$@"
