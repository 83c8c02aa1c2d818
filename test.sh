#!/usr/bin/env bash
# Installs what is missing, builds, and runs all the tests under Xvfb, with a HOME of their own and
# a fresh account service stand-in.
source "$(dirname "$0")/build.sh"
export NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages}
export HOME=$(mktemp -d)
export CRASH_REPORTS=$HOME/crash_reports.txt
setup_home "${TEST_ACCOUNT_SERVICE_PORT:-5444}"
trap '[ -n "$account_service_pid" ] && kill $account_service_pid' EXIT
xvfb-run -a dotnet test "$root/SolmeRex.slnx" --no-build -nologo
