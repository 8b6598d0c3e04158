#!/usr/bin/env bash
# Installs what is missing, builds everything and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth
fi
dotnet build ACheckerClient.slnx -nologo -v q
# The code's paths use backslashes; the tests' data folder is a new empty one unless given.
export MONO_IOMAP=all
export XDG_DATA_HOME="${XDG_DATA_HOME:-$(mktemp -d)}"
status=0
xvfb-run -a mono Tests/bin/xunit.console.exe Tests/bin/Tests.dll -noshadow | tee "$XDG_DATA_HOME/tests.log" || status=$?
awk '/Tests  Total:/ { gsub(",", ""); print ($3 - $7 - $9 - $5) " passed, " ($7 + $5) " failed" }' "$XDG_DATA_HOME/tests.log"
exit $status
