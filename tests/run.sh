#!/usr/bin/env bash
# Builds the updater and its tests, starts the web service replacement (stubs/start.sh), and runs every test under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
xbuild /nologo /verbosity:quiet tests/OMS_AutoUpdate.Tests.csproj
trap 'kill $(cat stubs/run/pids 2>/dev/null) 2>/dev/null || true' EXIT
bash stubs/start.sh
xvfb-run -a -s "-screen 0 1024x768x24" nunit-console -nologo -noresult tests/bin/OMS_AutoUpdate.Tests.dll
