#!/usr/bin/env bash
# Starts the BMS stand-in: a socat pseudo-terminal pair and the board program on one end.
# Usage: bash stubs/bms-device/run.sh [datafile]   (default board.dat beside this script)
#        bash stubs/bms-device/run.sh --build      (only build; prints the shim's path for LD_PRELOAD)
# First stdout line: the port the PC program should open ($BMS_DIR/ttyBMS). Stays in the foreground;
# stops socat and the board when it ends or gets INT/TERM. Board log: $BMS_DIR/board.log.
set -u
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
DIR="${BMS_DIR:-/tmp/bms-device}"
SHIM="$HERE/bin/libptyshim.so"
EXE="$HERE/bin/Release/net48/BmsDevice.exe"
mkdir -p "$DIR" "$HERE/bin"

# Build what is missing or stale, one builder at a time.
(
  flock 9
  if [ ! -f "$SHIM" ] || [ "$HERE/ptyshim.c" -nt "$SHIM" ]; then
    gcc -shared -fPIC -O2 -o "$SHIM.tmp" "$HERE/ptyshim.c" -ldl && mv -f "$SHIM.tmp" "$SHIM" || exit 1
  fi
  if [ ! -f "$EXE" ] || [ "$HERE/BmsDevice.cs" -nt "$EXE" ] || [ "$HERE/BmsDevice.csproj" -nt "$EXE" ]; then
    DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 dotnet build "$HERE/BmsDevice.csproj" -c Release -nologo -v q \
      >"$DIR/build.log" 2>&1 || { cat "$DIR/build.log" >&2; exit 1; }
  fi
) 9>"$HERE/bin/.build.lock" || { echo "build failed" >&2; exit 1; }
[ "${1:-}" = "--build" ] && { echo "$SHIM"; exit 0; }

DATA="${1:-$HERE/board.dat}"
[ -f "$DATA" ] || DATA="$HERE/$DATA"
[ -f "$DATA" ] || { echo "data file not found: ${1:-}" >&2; exit 2; }
DATA="$(cd "$(dirname "$DATA")" && pwd)/$(basename "$DATA")"

SOCAT_PID=; BOARD_PID=
cleanup() {
  trap - EXIT INT TERM
  for p in $BOARD_PID $SOCAT_PID; do kill "$p" 2>/dev/null; done
  for p in $BOARD_PID $SOCAT_PID; do wait "$p" 2>/dev/null; done
  rm -f "$DIR/ttyBMS" "$DIR/ttyBoard"
}
trap cleanup EXIT
trap 'exit 143' TERM
trap 'exit 130' INT
trap '' PIPE   # a reader that stops after the first line must not kill us before cleanup

rm -f "$DIR/ttyBMS" "$DIR/ttyBoard"
socat pty,raw,echo=0,link="$DIR/ttyBMS" pty,raw,echo=0,link="$DIR/ttyBoard" 2>"$DIR/socat.log" &
SOCAT_PID=$!
for _ in $(seq 100); do [ -e "$DIR/ttyBMS" ] && [ -e "$DIR/ttyBoard" ] && break; sleep 0.05; done
[ -e "$DIR/ttyBoard" ] || { echo "socat did not start" >&2; cat "$DIR/socat.log" >&2; exit 1; }

: >"$DIR/board.log"
LD_PRELOAD="$SHIM" mono "$EXE" "$DIR/ttyBoard" "$DATA" >>"$DIR/board.log" 2>&1 &
BOARD_PID=$!
for _ in $(seq 200); do
  grep -q " ready on " "$DIR/board.log" && break
  kill -0 "$BOARD_PID" 2>/dev/null || { cat "$DIR/board.log" >&2; exit 1; }
  sleep 0.05
done
grep -q " ready on " "$DIR/board.log" || { echo "board did not start" >&2; cat "$DIR/board.log" >&2; exit 1; }

echo "$DIR/ttyBMS"
echo "board: $DATA, log $DIR/board.log; stop with Ctrl-C" >&2
# Ends when either child ends (or on INT/TERM, through the traps).
wait -n "$SOCAT_PID" "$BOARD_PID"
