#!/usr/bin/env bash
# Installs what is missing, builds, and runs all the tests under Xvfb, with a HOME of their own.
source "$(dirname "$0")/build.sh"
export NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages}
export HOME=$(mktemp -d)
xvfb-run -a dotnet test "$root/SolmeRex.slnx" --no-build -nologo
