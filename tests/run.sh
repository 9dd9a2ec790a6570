#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Xvfb with the stand-ins from stubs/
# (started by the tests) and a fresh application data folder.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/TgContactMarket.Tests -c Release -v q -nologo
export MONO_IOMAP=all XDG_CONFIG_HOME=$(mktemp -d)
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  tests/TgContactMarket.Tests/bin/Release/net48/TgContactMarket.Tests.dll -noshadow "$@"
