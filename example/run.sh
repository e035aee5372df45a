#!/usr/bin/env bash
# The start: bash example/run.sh Class.Method
# Builds, starts the stand-ins that aren't running (stubs/up.sh), then calls the job through
# the example host under a Chinese GBK locale and China time (UTC+8), as on the scheduler's
# Chinese Windows.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/stubs/up.sh"
LANG=zh_CN.GBK TZ=Asia/Shanghai exec mono "$root/example/bin/Release/net48/Example.exe" "$@"
