#!/usr/bin/env bash
# Builds MOM2 Win (src/Mom2Win.csproj) and runs the tests of its model against the MOM2 stand-in (stubs/).
set -euo pipefail
cd "$(dirname "$0")"

# socat makes the pty pair the stand-in answers on; gcc builds the modem-lines shim
missing=""
command -v socat >/dev/null || missing="$missing socat"
command -v gcc >/dev/null || missing="$missing gcc libc6-dev"
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

shim_dir=$(mktemp -d)
trap 'rm -rf "$shim_dir"' EXIT
gcc -shared -fPIC -o "$shim_dir/libmodemlines.so" stubs/modemlines.c -ldl

dotnet build src/Mom2Win.csproj
dotnet build tests/Mom2Win.Tests/Mom2Win.Tests.csproj
LD_PRELOAD="$shim_dir/libmodemlines.so" dotnet test tests/Mom2Win.Tests/Mom2Win.Tests.csproj --no-build
