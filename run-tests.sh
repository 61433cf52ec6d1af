#!/usr/bin/env bash
# Builds the library and its tests, runs the tests under Mono (Windows Forms needs a display:
# xvfb-run gives one), and ends with the line "N passed, N failed". The tests run in the runner's
# own application domain (-noappdomain), where the runner is the entry program, as an application is.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/WelmeRen.Tests -nologo -v quiet || exit 1
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
log=$(mktemp)
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/WelmeRen.Tests/bin/Debug/net48/WelmeRen.Tests.dll -noappdomain 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
totals=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -n 1)
rm -f "$log"
if [ -z "$totals" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
read -r total errors failed skipped <<<"$(echo "$totals" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
[ "$status" -eq 0 ] && [ $((errors + failed)) -eq 0 ]
