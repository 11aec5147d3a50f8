#!/usr/bin/env bash
# Builds the updater and its tests and runs every test under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
xbuild /nologo /verbosity:quiet tests/OMS_AutoUpdate.Tests.csproj
xvfb-run -a -s "-screen 0 1024x768x24" nunit-console -nologo tests/bin/OMS_AutoUpdate.Tests.dll
