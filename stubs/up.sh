#!/usr/bin/env bash
# Builds TelneNor, the example host and the stand-ins, then starts what isn't running: the
# stand-in database (stubs/db.sh) and the stand-in servers (stubs/Platform, log in
# /tmp/telnenor/platform.log), on the addresses that example/App.config names.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$root/example/App.config"; }
export LANG=zh_CN.GBK DOTNET_CLI_UI_LANGUAGE=en DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1
mkdir -p "$root/.run"
for project in example stubs/Platform; do
  dotnet build "$root/$project" -c Release -v q -nologo >"$root/.run/build.log" 2>&1 || { cat "$root/.run/build.log"; exit 1; }
done
bash "$root/stubs/db.sh"
zhongtai=$(setting ZhongtaiServer)
listening() { (exec 3<>"/dev/tcp/127.0.0.1/${zhongtai##*:}") 2>/dev/null; }
if ! listening; then
  mkdir -p /tmp/telnenor
  setsid mono "$root/stubs/Platform/bin/Release/net48/Platform.exe" "$zhongtai" "$(setting WeixinServer)" \
    /tmp/telnenor/platform.log </dev/null >>/tmp/telnenor/platform.out 2>&1 &
  for _ in $(seq 60); do listening && break; sleep 0.5; done
fi
