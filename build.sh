#!/usr/bin/env bash
# Builds everything: the program, the stubs, the report web API stand-in and the tests; then puts the
# Mono facade of System.Threading.Tasks.Extensions into every output folder that runs code.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Qualara.Scheduler.csproj -c Release -nologo -v q
dotnet build stubs/ReportApi/ReportApi.csproj -c Release -nologo -v q
dotnet build tests/Qualara.Scheduler.Tests.csproj -c Release -nologo -v q
package=${NUGET_PACKAGES:-$HOME/.nuget/packages}/system.threading.tasks.extensions/4.6.3/lib/net462
for dir in src/bin/Release/net48 tests/bin/Release/net48; do
  bash stubs/MonoFacade/build.sh "$package/System.Threading.Tasks.Extensions.dll" "$dir"
done
