#!/usr/bin/env bash
# Installs the Debian packages the build, the program and the tests need, then builds everything.
set -eu
cd "$(dirname "$0")"
need=""
for p in mono-devel xvfb xauth libgdiplus socat fonts-droid-fallback mbpoll; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
for p in tests/ZALVARO.Tests/ZALVARO.Tests.csproj examples/MonitorHost/MonitorHost.csproj examples/HmiForm/HmiForm.csproj stubs/MesStub/MesStub.csproj; do
  dotnet build $p -nologo -v q -clp:ErrorsOnly
done
