#!/usr/bin/env bash
# Builds the whole suite (Suite.sln) and runs every test project under Mono and Xvfb.
# The last line it prints is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Suite.slnx -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
# The modem-line stand-in for pseudo-terminal serial ports (stubs/ptyserial), for LD_PRELOAD.
gcc -shared -fPIC -o out/libptyserial.so stubs/ptyserial/ptyserial.c -ldl
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp -d)
export MONO_IOMAP=all runner results
# One X server for all the test assemblies; -noreset keeps it from resetting (and dropping new
# connections) each time a test process closes the last one.
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" bash -c '
for i in $(seq 50); do xdpyinfo >/dev/null 2>&1 && break; sleep 0.2; done
# Mono can deadlock the runner while it unloads a test domain after the last test (a timer thread
# aborted mid-sort raises an unhandled exception during the unload): a time limit ends such a run,
# and an assembly that left no result is run once more.
for dll in tests/*/bin/Debug/*.Tests.dll; do
  xml="$results/$(basename "$dll" .dll).xml"
  for try in 1 2; do
    timeout -k 10 900 mono "$runner" "$dll" -noshadow -parallel none -xml "$xml"
    [ -f "$xml" ] && break
  done
done'
passed=0 failed=0
for xml in "$results"/*.xml; do
  [ -f "$xml" ] || continue
  p=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' | paste -sd+ | bc)
  f=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' | paste -sd+ | bc)
  e=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' errors="[0-9]*"' | grep -o '[0-9]*' | paste -sd+ | bc)
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0} + ${e:-0}))
done
count=$(ls tests/*/bin/Debug/*.Tests.dll 2>/dev/null | wc -l)
reported=$(ls "$results"/*.xml 2>/dev/null | wc -l)
failed=$((failed + count - reported))
rm -rf "$results"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
