#!/usr/bin/env bash
# Builds the pty shim of stubs/, the library and the example, then runs every test with the shim
# preloaded (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build example
LD_PRELOAD="$PWD/stubs/ptyshim.so" dotnet test tests/LightContrl.Tests
