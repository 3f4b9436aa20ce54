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
    # The server answers once it has its keys; the first start generates them (a minute or so).
    while ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && kill -0 $! 2>/dev/null; do sleep 1; done
    # CloudData.getCertType types a certificate only when Mono finds its chain's root: the
    # server's test CA goes into this user's Mono trust store.
    certmgr -add -c Trust stubs/CloudServer/bin/Debug/net48/out/ca.cer > /dev/null
fi
export PATH="$PWD/stubs/bin:$PATH"
# PAdES mass signing builds its file paths with "\"; Mono 6.8 maps them to "/" with this.
export MONO_IOMAP=all
exec mono "$out/CloudService.exe" "$@"
