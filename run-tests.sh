#!/usr/bin/env bash
# Installs what is missing, builds, and runs every test under Mono/Xvfb (xunit.runner.console).
set -eu
cd "$(dirname "$0")"
./setup.sh
./db.sh
./printer.sh
bin=tests/ZALVARO.Tests/bin
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe* $bin/
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.runner.*.dll $bin/
gcc -shared -fPIC -O2 -o $bin/libserialpty.so stubs/serialpty/serialpty.c -ldl
cd $bin
set +e
# the serial tests run over socat pseudo-terminals, which need the modem-line stand-in
LD_PRELOAD=$PWD/libserialpty.so MONO_IOMAP=all xvfb-run -a mono xunit.console.exe ZALVARO.Tests.dll -noshadow -appdomains denied "$@" 2>&1 | tee /tmp/zalvaro-tests.log
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/zalvaro-tests.log | tail -1 | \
  awk '{ printf "%d passed, %d failed, %d skipped\n", $1-$2-$3-$4, $2+$3, $4 }'
exit $rc
