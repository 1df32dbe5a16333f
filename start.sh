#!/usr/bin/env bash
# Builds, starts the REST server stand-in on port 18081 and opens the host window with the add-in
# (under xvfb-run when there is no display). The server stops when the window closes.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build RestExcelAddIn.slnx -nologo -v q >/dev/null
mono stubs/RestServer/bin/Debug/RestServer.exe "${PORT:-18081}" > "${SERVER_LOG:-/tmp/restserver.log}" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
if [ -n "${DISPLAY:-}" ]; then
  mono stubs/ExcelHost/bin/Debug/ExcelHost.exe
else
  xvfb-run -a mono stubs/ExcelHost/bin/Debug/ExcelHost.exe
fi
