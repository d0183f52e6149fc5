#!/usr/bin/env bash
# Starts socat and the board stand-in, runs the example on the plug-in's end of the pty pair,
# and stops both when the example ends. Arguments go to the example after the port: [crib] [station].
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/Board/Board.csproj -v quiet -nologo >/dev/null
dotnet build example/Example.csproj -v quiet -nologo >/dev/null
rm -f /tmp/toolcube /tmp/toolcube-board
socat pty,raw,echo=0,link=/tmp/toolcube pty,raw,echo=0,link=/tmp/toolcube-board &
socat_pid=$!
trap 'kill ${board_pid:-} $socat_pid 2>/dev/null' EXIT
while [ ! -e /tmp/toolcube-board ]; do sleep 0.1; done
dotnet stubs/Board/bin/Debug/net10.0/Board.dll /tmp/toolcube-board &
board_pid=$!
dotnet example/bin/Debug/net10.0/Example.dll /tmp/toolcube "$@"
