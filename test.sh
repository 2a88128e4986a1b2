#!/bin/bash
# Builds everything, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"
bash build.sh
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" out/tests/SetUp.Tests.dll -noshadow
