#!/usr/bin/env bash
# Builds what is missing and starts SolmeRex.exe on $DISPLAY, passing on its arguments.
source "$(dirname "$0")/build.sh"
exec mono "$root/002_SolmeRex/bin/Debug/net48/SolmeRex.exe" "$@"
