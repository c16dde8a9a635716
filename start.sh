#!/bin/bash
# Starts the course server replacement (stubs/TaijiServer) in the background, then the app's
# player (examples/Player) on this terminal's input; stops the server when the player exits.
# Arguments go to the server (e.g. --version 2).
# The server's lines (requests, QR scan addresses) go to standard error, the screens to output.
cd "$(dirname "$0")"
HOSTS='127.0.0.1 api.taiji.example img.taiji.example video.taiji.example'
grep -q 'api\.taiji\.example' /etc/hosts || echo "$HOSTS" >> /etc/hosts || exit 1
dotnet build -v q -nologo stubs/TaijiServer >&2 && dotnet build -v q -nologo examples/Player >&2 || exit 1
dotnet stubs/TaijiServer/bin/Debug/net10.0/TaijiServer.dll "$@" 1>&2 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; do sleep 0.2; done
dotnet examples/Player/bin/Debug/net10.0/Player.dll
