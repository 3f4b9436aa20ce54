#!/bin/sh
# Builds the native stand-ins into OUTDIR (default: the exe's folder), under the file names
# Mono 6.8 probes for each DllImport name: lib<name>.so, the name spelled as in the code.
# The two crypto providers are named as CloudData.cs imports them (names ending in CSP, KSP).
set -e
here=$(cd "$(dirname "$0")" && pwd)
src=$here/../../src/CloudService
out=${1:-$src/bin/Debug/net48}
mkdir -p "$out"
build() { gcc -shared -fPIC -O2 -Wall -o "$out/$1" "$here/$2" $3; }

build libUser32.Dll.so user32.c "-lX11 -ldl"
ln -sf libUser32.Dll.so "$out/libuser32.dll.so"
build libKernel32.so kernel32.c
build libAdvapi32.so crypt.c -ldl
ln -sf libAdvapi32.so "$out/libNcrypt.so"
build libCryptui.so cryptui.c -ldl
for name in $(sed -n 's/.*DllImport("\([^"]*[CK]SP\)".*/\1/p' "$src/CloudData.cs" | sort -u); do
    build "lib$name.so" provider.c "-DKIND=\"${name#"${name%???}"}\""
done
