#!/usr/bin/env bash
# Builds the solution, then runs every test under Mono inside Xvfb, with a registry and a home
# of the run's own, so the machine's registry is left alone.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
scratch=$(mktemp -d)
MONO_IOMAP=all MONO_REGISTRY_PATH="$scratch" HOME="$scratch" xvfb-run -a mono --debug "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none "$@"
