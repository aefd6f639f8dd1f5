#!/usr/bin/env bash
# On a clean checkout: installs what is missing (Debian's mono-complete and mariadb-server), sets up
# the database, builds everything and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v mysqld >/dev/null; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mariadb-server >/dev/null
fi
bash stubs/db/setup.sh
bash build.sh
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/Qualara.Scheduler.Tests.dll | tee /tmp/qualara-tests.txt
rc=${PIPESTATUS[0]}
set -e
grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" /tmp/qualara-tests.txt | tail -1 |
  awk -F'[:,] *' '{ printf "%d passed, %d failed, %d skipped\n", $2 - $4 - $6 - $8, $4 + $6, $8 }'
exit "$rc"
