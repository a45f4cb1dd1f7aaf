#!/usr/bin/env bash
# Builds everything: the front-end files from npm, then the solution (web root's bin/).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
bash "$root/scripts/frontend.sh"
dotnet build "$root/EvbeRix.sln" -nologo -v q
