#!/usr/bin/env bash
# Builds what is missing, starts the account service stand-in when it isn't running, and starts
# SolmeRex.exe on $DISPLAY, passing on its arguments.
source "$(dirname "$0")/build.sh"
setup_home "${ACCOUNT_SERVICE_PORT:-5443}"
exec mono "$root/SolmeRex/bin/Debug/net48/SolmeRex.exe" "$@"
