#!/usr/bin/env bash
# Builds every project and runs the tests under Mono and Xvfb; ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -c Debug -nologo -v q
root=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$root/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
status=0
(cd tests/bin/Debug/net48 && MONO_IOMAP=all xvfb-run -a mono "$runner" Tests.dll -noappdomain) 2>&1 | tee "$out" || status=$?
summary=$(grep -E "=== TEST EXECUTION SUMMARY ===" -A 3 "$out" | grep -E "Total: " | tail -1 || true)
total=$(echo "$summary" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
skipped=$(echo "$summary" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
total=${total:-0}; failed=${failed:-0}; skipped=${skipped:-0}
passed=$((total - failed - skipped))
echo "$passed passed, $failed failed"
if [ "$status" -ne 0 ] || [ "$failed" -ne 0 ] || [ "$total" -eq 0 ]; then exit 1; fi
