#!/usr/bin/env bash
# Builds every project in CynoRa.sln and runs every test; the net48 tests run under Mono, and
# xvfb-run gives the WinForms tests a display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CynoRa.sln
xvfb-run -a dotnet test CynoRa.sln --no-build
