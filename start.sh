#!/bin/bash
# Starts LicenseManager.exe with the stand-in servers it needs (licence server + CRM, both on 127.0.0.1).
# Builds first when an output is missing or older than a source file. On a machine without a display:
#   xvfb-run -a ./start.sh
cd "$(dirname "$0")"
APP=001_LicenseManager/bin/Debug/LicenseManager.exe
SRV=stubs/RegistrationServer/bin/Debug/RegistrationServer.exe
stale() { [ ! -f "$1" ] || [ -n "$(find 00* stubs -path '*/bin' -prune -o -path '*/obj' -prune -o -newer "$1" -type f \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' -o -name '*.config' \) -print -quit)" ]; }
if stale "$APP" || stale "$SRV"; then
  dotnet build 001_LicenseManager/LicenseManager.csproj && dotnet build stubs/RegistrationServer/RegistrationServer.csproj || exit 1
fi
# The stand-in keeps its CRM store (crm-store.tsv) beside its exe.
(cd "$(dirname "$SRV")" && exec mono RegistrationServer.exe) &
SRV_PID=$!
trap 'kill $SRV_PID 2>/dev/null; wait $SRV_PID 2>/dev/null' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8733) 2>/dev/null && break; sleep 0.2; done
# stubs/ on the PATH: winword.exe there stands in for the word processor the e-mail editor starts.
PATH="$PWD/stubs:$PATH" MONO_IOMAP=all mono "$APP" "$@"
