#!/bin/sh
# Stand-in support: prepares this Linux machine as a machine description says (its registry
# values in Mono's registry store, its files with their versions): see README, Stand-ins.
# Usage: stubs/prepare-machine.sh [machine description]   (default: $THININSTALLER_MACHINE)
# Needs the build (dotnet build ThinInstaller.slnx), which makes stubs/bin/PrepareMachine.exe.
here=$(cd "$(dirname "$0")" && pwd)
THININSTALLER_MACHINE=${1:-$THININSTALLER_MACHINE}
export THININSTALLER_MACHINE
exec mono "$here/bin/PrepareMachine.exe"
