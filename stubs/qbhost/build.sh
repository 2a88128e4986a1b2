#!/bin/bash
# Builds the plain stand-ins of the host program's native DLLs into OUTDIR, under the exact
# names SetUp's DllImports use (Mono looks next to the assembly under that name).
set -e
if [ $# -ne 1 ]; then echo "usage: $0 OUTDIR" >&2; exit 2; fi
src="$(cd "$(dirname "$0")" && pwd)"
out="$1"
mkdir -p "$out"
cc() { gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/$1" "$src/$2" "$src/state.c"; }
cc FeaturesBridge.DLL featuresbridge.c
cp "$out/FeaturesBridge.DLL" "$out/FeaturesBridge.dll"
cc RealmMgmt.DLL realmmgmt.c
cc qbmas32.dll qbmas32.c
cc wininet.dll wininet.c
