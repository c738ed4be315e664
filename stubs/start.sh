#!/usr/bin/env bash
# Starts a program of this repository, or a device stand-in alone, each stand-in on one end of
# a pseudo-terminal pair made with socat (see README.md):
#   stubs/start.sh alnonex [n] [data file]      AlnoNex Service, the configurator stand-in on ./COM<n> (5)
#   stubs/start.sh ttrdownload [n]              TTRDownload, the bootloader stand-in on /dev/ttyUSB<n> (9)
#   stubs/start.sh configurator <link> [data]   the configurator stand-in alone, commands on stdin
#   stubs/start.sh bootloader <link>            the receiver bootloader stand-in alone
# The stand-ins write to .run/<name>.log; with AlnoNex Service, commands for the configurator stand-in
# go to .run/configurator.in, e.g.: echo go > .run/configurator.in
set -e
cd "$(dirname "$0")/.."
[ -f stubs/ptyshim.so ] || gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
[ -f stubs/bin/Debug/net48/Stubs.exe ] || dotnet build AlnoNex.sln -v q
export LD_PRELOAD=$PWD/stubs/ptyshim.so MONO_IOMAP=all
mkdir -p .run
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
trap 'exit 1' INT TERM HUP
stub="mono stubs/bin/Debug/net48/Stubs.exe"

# run <command...>: in the background with this script's input, so that a signal to the
# script is handled at once and its stand-ins end with it
run() {
	"$@" <&0 &
	wait $!
}

# pty <link> <name>: the pair, one end at <link>, the other at .run/<name>.tty
pty() {
	socat pty,link="$1",raw,echo=0 pty,link=".run/$2.tty",raw,echo=0 &
	while [ ! -e "$1" ] || [ ! -e ".run/$2.tty" ]; do sleep 0.1; done
}

case "$1" in
alnonex)
	n=${2:-5}
	pty "COM$n" configurator
	rm -f .run/configurator.in && mkfifo .run/configurator.in
	$stub configurator .run/configurator.tty "${3:-stubs/installation.txt}" <> .run/configurator.in > .run/configurator.log 2>&1 &
	run mono SeldarelAlnoNex/bin/Debug/net48/SeldarelAlnoNex.exe -COM"$n" ;;
ttrdownload)
	n=${2:-9}
	pty "/dev/ttyUSB$n" bootloader
	$stub bootloader .run/bootloader.tty > .run/bootloader.log 2>&1 &
	run mono TTRDownload/bin/Debug/net48/TTRDownload.exe ;;
configurator)
	pty "$2" configurator
	run $stub configurator .run/configurator.tty "${3:-stubs/installation.txt}" ;;
bootloader)
	pty "$2" bootloader
	run $stub bootloader .run/bootloader.tty ;;
*)
	sed -n '2,10p' "$0"; exit 2 ;;
esac
