#!/usr/bin/env bash
# Builds the program and its stand-ins, starts the stand-in server (stubs/CloudServer) unless
# one already answers on its port, and runs the program under Mono with the switches given,
# e.g. ./start.sh /autologin USER OTP. Needs an X display (Xvfb) for the tray.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q CloudService.sln
out=src/CloudService/bin/Debug/net48
port=18080
if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
    mono stubs/CloudServer/bin/Debug/net48/CloudServer.exe --port $port > "${TMPDIR:-/tmp}/cloudserver.log" 2>&1 &
    sleep 2
fi
export PATH="$PWD/stubs/bin:$PATH"
exec mono "$out/CloudService.exe" "$@"
