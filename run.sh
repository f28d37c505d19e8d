#!/usr/bin/env bash
# Builds and starts the game (./run.sh) or its tests (./run.sh test) under Wine's 32-bit build.
set -e
cd "$(dirname "$0")"
export WINEPREFIX="$PWD/.wine" WINEDEBUG=-all
[ -d "$WINEPREFIX" ] || WINEDLLOVERRIDES="mscoree,mshtml=" wineboot -i
export WINEDLLOVERRIDES="mshtml="
# No sound card: ALSA's null device stands in for it.
[ -e /dev/snd ] || export ALSA_CONFIG_PATH="$PWD/stubs/asound.conf"
if [ "$1" = test ]; then project=tests exe=Tests.exe; else project=src exe=Game.exe; fi
dotnet build "$project" -nologo -v q
cd "$project/bin/Debug/net10.0/win-x86"
if [ -n "$DISPLAY" ]; then wine "$exe"; else xvfb-run -a wine "$exe"; fi
