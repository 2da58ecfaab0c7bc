#!/usr/bin/env bash
# Builds every project in CynoRa.sln and runs every test; the net48 tests run under Mono, and
# xvfb-run gives the WinForms tests a display. -noreset: by default Xvfb resets when its last client
# leaves, and a client opening the display meanwhile fails ("unable to open display"); the test
# host and the Launch program it starts connect at about the same time.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CynoRa.sln
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test CynoRa.sln --no-build
