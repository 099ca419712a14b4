#!/usr/bin/env bash
# The start: builds, starts the GCC server replacement on 127.0.0.1:27779 and the device pointed at
# it (GCC_SERVER); the server stops when the device ends.
#   stubs/start.sh [--data DIR] [--boot]
# Server options (e.g. accepted company codes) come from GCC_SERVER_ARGS="--company ABCD1234EFGH".
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/stubs/Device" -nologo -v q >/dev/null
dotnet build "$root/stubs/GccServer" -nologo -v q >/dev/null

dotnet "$root/stubs/GccServer/bin/Debug/net10.0/GccServer.dll" --urls http://127.0.0.1:27779 ${GCC_SERVER_ARGS:-} &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 2

GCC_SERVER=http://127.0.0.1:27779 dotnet "$root/stubs/Device/bin/Debug/net10.0/Device.dll" "$@"
