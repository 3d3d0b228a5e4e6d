#!/usr/bin/env bash
# Builds everything and runs every test assembly under Xvfb with a window manager; ends with
# "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build TallaNix.slnx -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
log=$(mktemp)
# openbox lets windows be minimized, which the single-instance tests look at.
xvfb-run -a sh -c 'openbox >/dev/null 2>&1 & MONO_IOMAP=all mono "$@"' sh "$runner" tests/*/bin/Debug/net48/*.Tests.dll -parallel none -noshadow 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
read -r total failed errors skipped < <(grep -oE 'Total: *[0-9]+, Errors: *[0-9]+, Failed: *[0-9]+, Skipped: *[0-9]+' "$log" |
  sed -E 's/[^0-9]+/ /g' | awk '{t+=$1; e+=$2; f+=$3; s+=$4} END {print t+0, f+0, e+0, s+0}')
rm -f "$log"
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$total" -gt 0 ] && [ $((failed + errors)) -eq 0 ]
