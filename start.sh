#!/usr/bin/env bash
# Starts SecurityConfigurator on the stand-ins, in a run folder outside the tracked files
# (RUN_DIR, default ./run): builds, copies the program and, on the first start, the stand-in
# sites and service; starts the SQL Server stand-in (port SQL_PORT, default 14330) and the
# asset management service of the site cms3 (port ASSET_PORT, default 14380), and registers the
# service in the run folder's own Mono registry. The stand-ins end when the program ends.
# "start.sh example" runs the example host (examples/CertificateManagerHost) instead.
set -euo pipefail
cd "$(dirname "$0")"
# Without a display, the window opens in a virtual one.
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1024x768x24" bash "$0" "$@"; fi
SQL_PORT=${SQL_PORT:-14330}
ASSET_PORT=${ASSET_PORT:-14380}
run=$(mkdir -p "${RUN_DIR:-run}" && cd "${RUN_DIR:-run}" && pwd)
dotnet build Security.sln -nologo -v q >/dev/null
cp -ru SecurityConfigurator/bin/Debug/net48/. "$run/"
cp -u examples/CertificateManagerHost/bin/Debug/net48/CertificateManagerHost.exe* "$run/"
if [ ! -d "$run/sites" ]; then
  cp -r stubs/sites "$run/sites" && mv "$run/sites/MetaBase.xml" "$run/"
  mkdir -p "$run/service" && cp stubs/JallavikWindowsService/bin/Debug/net48/JallavikWindowsService.exe* "$run/service/"
fi
find "$run/sites" -name web.config -exec sed -i "s/server=127.0.0.1,[0-9]*;/server=127.0.0.1,$SQL_PORT;/; s#127.0.0.1:[0-9]*/#127.0.0.1:$ASSET_PORT/#" {} +
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" IIS_METABASE="$run/MetaBase.xml"
mono "$run/service/JallavikWindowsService.exe" install >/dev/null
mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe "$SQL_PORT" cmsuser Secret1 >"$run/sqlserver.log" 2>&1 &
mono stubs/AssetManagement/bin/Debug/net48/AssetManagementStandIn.exe "$ASSET_PORT" "$run/sites/cms3" >"$run/assetmanagement.log" 2>&1 &
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
cd "$run"
if [ "${1:-}" = example ]; then
  mono CertificateManagerHost.exe
  exit
fi
# Mono's runtime under the program's name, so that the program's process carries that name as it
# does on Windows (its single-instance check looks for processes by name).
ln -f "$(readlink -f "$(command -v mono)")" SecurityConfigurator 2>/dev/null || cp -u "$(readlink -f "$(command -v mono)")" SecurityConfigurator
./SecurityConfigurator SecurityConfigurator.exe "$@"
