#!/usr/bin/env bash
# Builds each stand-in for a Windows or native DLL (stubs/native/NAME.c) into stubs/native/bin/libNAME.so.
# A line "/* link: FLAGS */" in a source adds linker flags. Assemblies map the DLL names with dllmap
# entries in their .config; programs and tests run with LD_LIBRARY_PATH=stubs/native/bin.
set -e
cd "$(dirname "$0")"
mkdir -p bin
for c in *.c; do
  gcc -shared -fPIC -O2 -Wall -o "bin/lib${c%.c}.so" "$c" $(sed -n 's|^/\* link: \(.*\) \*/$|\1|p' "$c")
done
