#!/usr/bin/env bash
# The README's test command: runs the suite's tests under Mono, with Windows paths mapped and a
# registry of their own, so no test writes the machine's registry.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$(mktemp -d)"
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}" DOTNET_CLI_HOME="$HOME"
export HOME="$(mktemp -d)"
dotnet test DorreVan.Tests.csproj 2>&1 | tee "$MONO_REGISTRY_PATH.log"
status=${PIPESTATUS[0]}
grep -oE "Failed: +[0-9]+, Passed: +[0-9]+" "$MONO_REGISTRY_PATH.log" | tail -1 | awk '{gsub(",",""); print $4 " passed, " $2 " failed"}'
exit $status
