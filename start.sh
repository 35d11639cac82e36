#!/bin/bash
# Starts BelvaTo with its stand-ins from stubs/: builds, starts the service stand-in on 127.0.0.1,
# runs a copy of the program whose settings point at it, with the address opener (stubs/urlopen,
# stubs/bin/xdg-open), Outlook's contacts file
# and a Thunderbird home from stubs/. Under xvfb-run -a when there is no display.
set -e
cd "$(dirname "$0")"
HERE=$PWD
PORT=${PORT:-8787}
BASE=http://127.0.0.1:$PORT
for p in 002_MicrosoftLiveFX/BelvaTo.csproj stubs/ServiceStandIn/ServiceStandIn.csproj; do dotnet build $p -nologo -v q | grep -E ": error " && exit 1; done
RUN=$(mktemp -d)
cp -r 002_MicrosoftLiveFX/bin/Debug/net48/. "$RUN"
sed -i -e "s#https://user-ctp.windows.net/#$BASE/livefx/#" -e "s#http://www.vendor.example/#$BASE/#" \
  -e "s#https://www.google.com/#$BASE/google/#" -e "s#https://login.yahoo.com/#$BASE/yahoo/#" "$RUN/BelvaTo.exe.config"
mono stubs/ServiceStandIn/bin/Debug/net48/ServiceStandIn.exe $PORT stubs/ServiceStandIn/data &
SERVER=$!
trap 'sleep 2; kill $SERVER' EXIT
sleep 1
gcc -shared -fPIC -o stubs/urlopen/liburlopen.so stubs/urlopen/urlopen.c -ldl
export PATH=$HERE/stubs/bin:$PATH MONO_IOMAP=all LD_PRELOAD=$HERE/stubs/urlopen/liburlopen.so
export OUTLOOK_CONTACTS=${OUTLOOK_CONTACTS-$HERE/stubs/Outlook/contacts.txt}
export userprofile=${userprofile:-$HERE/stubs/sample-home}
if [ -z "$DISPLAY" ]; then xvfb-run -a mono "$RUN/BelvaTo.exe"; else mono "$RUN/BelvaTo.exe"; fi
