# Sourced by start.sh and tests/run: brings up a 240x320 device screen with
# matchbox-window-manager on it (Xephyr in a window where a display is present, else Xvfb),
# exports DISPLAY and stops both when the shell exits. Keys don't repeat (-r): X repeats a held
# key as releases and presses, where the device sends one release when the key is let go.
n=20
while [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
if [ -n "$DISPLAY" ] && command -v Xephyr > /dev/null; then
	Xephyr :$n -screen 240x320 -r -nolisten tcp 2> /dev/null &
else
	Xvfb :$n -screen 0 240x320x24 -r -nolisten tcp 2> /dev/null &
fi
server=$!
trap 'kill $wm $server 2> /dev/null' EXIT
while [ ! -e /tmp/.X11-unix/X$n ]; do sleep 0.2; done
export DISPLAY=:$n
matchbox-window-manager -use_titlebar no 2> /dev/null &
wm=$!
