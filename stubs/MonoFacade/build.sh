#!/usr/bin/env bash
# Builds the facade with Mono's mcs, delay-signed with the public key of the package's own copy:
#   build.sh <the package's System.Threading.Tasks.Extensions.dll> <output folder>
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
tmp=$(mktemp -d)
sn -q -e "$1" "$tmp/key.snk"
mcs -nologo -target:library -delaysign+ -keyfile:"$tmp/key.snk" -out:"$2/System.Threading.Tasks.Extensions.dll" "$here/Facade.cs"
rm -rf "$tmp"
