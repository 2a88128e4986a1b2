#!/bin/bash
# Builds SetUp, the stand-ins, the tests and the example into out/; the native host stand-in is
# built beside each program that loads SetUp.dll.
set -e
cd "$(dirname "$0")"
dotnet build tests/SetUp.Tests.csproj -o out/tests
dotnet build examples/HostExample/HostExample.csproj -o out/example
dotnet build stubs/Services/Services.csproj -o out/services
for dir in out/tests out/example; do
    bash stubs/qbhost/build.sh "$dir"
done
