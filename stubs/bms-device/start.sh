#!/usr/bin/env bash
# Starts the program against the board stand-in: builds it, starts line and board (run.sh),
# then runs TorvaLio.exe under Mono with the pty shim (under Xvfb when there is no display).
# Extra arguments go to run.sh (a data file, e.g. board-48.dat). Type the printed port in 串口.
set -eu
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
ROOT="$(cd "$HERE/../.." && pwd)"
dotnet build "$ROOT/src/TorvaLio.csproj" -nologo -v q >/dev/null
SHIM="$(bash "$HERE/run.sh" --build)"
PORTFILE="$(mktemp)"
setsid bash "$HERE/run.sh" "$@" >"$PORTFILE" &
BOARD=$!
trap 'kill -s TERM -- -$BOARD 2>/dev/null; rm -f "$PORTFILE"' EXIT
until [ -s "$PORTFILE" ]; do kill -0 $BOARD; sleep 0.1; done
echo "board on $(head -1 "$PORTFILE"): type this path in the 串口 box and press 建立连接"
RUN="mono"; [ -n "${DISPLAY:-}" ] || RUN="xvfb-run -a mono"
cd "$ROOT/src/bin/Debug/net48" && LD_PRELOAD="$SHIM" $RUN TorvaLio.exe
