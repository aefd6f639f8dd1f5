#!/usr/bin/env bash
# Brings up what the program needs on this machine in place of the outside systems: the database
# (stubs/db) and the report web API stand-in (stubs/ReportApi) on port 5081, which src/App.config's
# QualaraReportApi names, serving stubs/ReportApi/subscriptions.json. Run ./build.sh first.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bash "$here/db/setup.sh"
if ! (exec 3<>/dev/tcp/127.0.0.1/5081) 2>/dev/null; then
  nohup mono "$here/ReportApi/bin/Release/net48/ReportApi.exe" 5081 "$here/ReportApi/subscriptions.json" >/tmp/qualara-report-api.log 2>&1 &
  sleep 1
fi
