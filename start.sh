#!/bin/bash
# Starts the program against the device stand-in (stubs/): a socat pty pair as the serial line,
# the Modbus slave stand-in on one end with the password register (0) preset to 1234, and the
# program on the other end, its port setting pointed there in the built config file. Both run
# with ptyshim.so preloaded; the program runs under Xvfb when there is no display. When the
# program ends, the stand-ins end.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build src -v q -nologo
dotnet build stubs -v q -nologo
line=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$line"' EXIT
socat pty,raw,echo=0,link="$line/device" pty,raw,echo=0,link="$line/program" &
while [ ! -e "$line/device" ] || [ ! -e "$line/program" ]; do sleep 0.1; done
export LD_PRELOAD=$PWD/stubs/ptyshim.so
mono stubs/bin/Debug/net48/ModbusSlave.exe "$line/device" 1234 &
sed -i "s|\"PortName\" value=\"[^\"]*\"|\"PortName\" value=\"$line/program\"|" src/bin/Debug/net48/AF1500PManager.exe.config
if [ -n "$DISPLAY" ]; then
	mono src/bin/Debug/net48/AF1500PManager.exe
else
	xvfb-run -a -s "-screen 0 1280x720x24" mono src/bin/Debug/net48/AF1500PManager.exe
fi
