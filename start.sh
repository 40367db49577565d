#!/usr/bin/env bash
# ./start.sh gather : the PLC stand-in for the modules of default.json, then the gather program.
set -eu
cd "$(dirname "$0")"
./setup.sh
run() { if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi; }
pkill -f PlcStub.exe 2>/dev/null || true
mono stubs/PlcStub/bin/PlcStub.exe 127.0.0.1 127.0.0.2 &
sleep 1
cd bin
case "${1:-gather}" in
  gather) MONO_IOMAP=all run mono ZALVARO.exe ;;
esac
