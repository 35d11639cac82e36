#!/bin/bash
# Installs what is missing (Debian's Mono and xvfb), builds every project and runs all tests under Mono.
set -e
cd "$(dirname "$0")"
PACKAGES="mono-devel libmono-system-windows-forms4.0-cil libmono-system-servicemodel4.0a-cil libmono-system-runtime-serialization4.0-cil xvfb xauth xdg-utils curl gcc"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi
dotnet build BackEnd.slnx -nologo -v q
RUNNER=$(find ~/.nuget/packages/xunit.runner.console -name xunit.console.exe -path '*net48*' | head -1)
gcc -shared -fPIC -o stubs/urlopen/liburlopen.so stubs/urlopen/urlopen.c -ldl
export MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/urlopen/liburlopen.so PATH=$PWD/stubs/bin:$PATH
xvfb-run -a mono "$RUNNER" tests/bin/Debug/net48/Tests.dll -xml tests/bin/TestResults.xml -noshadow "$@"
