#!/usr/bin/env bash
# Starts the stand-ins in stubs/ (the web client on 127.0.0.1:8765 with seed.json, the licence
# server on 127.0.0.1:8766) and the program pointed at them through local.config.
set -e
cd "$(dirname "$0")/.."
dotnet build src -c Release -v q -nologo
out=src/bin/Release/net48
python3 stubs/webclient/server.py 8765 stubs/webclient/seed.json &
python3 stubs/licence/server.py 8766 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
cat > $out/local.config <<CFG
<appSettings>
  <add key="WebClientUrl" value="http://127.0.0.1:8765/" />
  <add key="LicenceServerUrl" value="http://127.0.0.1:8766/" />
</appSettings>
CFG
export MONO_IOMAP=all
# About > restart starts a new instance: the display stays while any instance runs.
run="mono $out/TgContactMarket.exe; while pgrep -f TgContactMarket.exe >/dev/null; do sleep 1; done"
if [ -n "$DISPLAY" ]; then bash -c "$run"; else xvfb-run -a bash -c "$run"; fi
