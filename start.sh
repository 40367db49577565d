#!/usr/bin/env bash
# ./start.sh gather  : the PLC stand-in for the modules of default.json, then the gather program.
# ./start.sh monitor : the PLC and MES stand-ins, the gather program (its alarm service on 8081)
#                      in the background, then the host example that opens the oven monitor.
# ./start.sh hmi     : the PLC stand-in with D100 = 253 and D120 = 0x1A, then the library's
#                      example form (examples/HmiForm) bound to it through VHmiApi.
set -eu
cd "$(dirname "$0")"
./setup.sh
run() { if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi; }
export MONO_IOMAP=all
pkill -f 'PlcStub.exe|MesStub.exe' 2>/dev/null || true
mono stubs/PlcStub/bin/PlcStub.exe 127.0.0.1 127.0.0.2 127.0.0.4 &
sleep 1
case "${1:-gather}" in
  gather) cd bin && run mono ZALVARO.exe ;;
  monitor)
    mono stubs/MesStub/bin/MesStub.exe http://127.0.0.1:8090/api/mes/ EQ01 &
    (cd bin && run mono ZALVARO.exe) &
    cd examples/MonitorHost/bin && run mono MonitorHost.exe ;;
  hmi)
    mbpoll -0 -1 -r 100 127.0.0.1 253 >/dev/null
    mbpoll -0 -1 -r 120 127.0.0.1 26 >/dev/null
    cd examples/HmiForm/bin && run mono HmiForm.exe ;;
esac
