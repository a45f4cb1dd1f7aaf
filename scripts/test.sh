#!/usr/bin/env bash
# The test command: installs what is missing, builds, starts the site and runs every test.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
bash "$root/scripts/install.sh"
bash "$root/scripts/build.sh"
bash "$root/scripts/start.sh"
trap 'bash "$root/scripts/stop.sh"' EXIT
export MONO_IOMAP=all
dotnet test "$root/EvbeRix.sln" --no-build -nologo
