#!/usr/bin/env bash
# Starts Dynamo3 the device's way on this machine: a 240x320 device screen (screen.sh) and the
# coredll stand-in's sample desktop (stubs/desktop.txt). The device's registry and keys file live in
# $DYNAMO3_HOME (default ~/.dynamo3).
set -e
top=$(cd "$(dirname "$0")" && pwd)
dotnet build "$top/Dynamo3/Dynamo3.csproj" -nologo -v q -clp:ErrorsOnly
home=${DYNAMO3_HOME:-$HOME/.dynamo3}
mkdir -p "$home/registry"
: > "$home/keys"
. "$top/screen.sh"
cat << INFO
Dynamo3 runs on display :$n. It hides at start; to press its hot key (195), hold the key and
let it go by writing the keys file:
  echo 195 > $home/keys; sleep 1; : > $home/keys
A screenshot:  import -display :$n -window root shot.png
Taps and keys: xdotool (DISPLAY=:$n xdotool mousemove 60 80 click 1; xdotool key Right)
INFO
export MONO_IOMAP=all MONO_REGISTRY_PATH="$home/registry"
export COREDLL_DESKTOP="$top/stubs/desktop.txt" COREDLL_KEYS="$home/keys"
cd "$top/Dynamo3/bin/Debug/net48"
mono Dynamo3.exe
