#!/usr/bin/env bash
# Starts the app as a person uses it here: s3rver (the S3 bucket, with the sample procedure
# documents), the API replacement on 127.0.0.1:$API_PORT (default 5080), then the launcher,
# which runs the app in this terminal through the text host. The servers stop when the app ends.
set -euo pipefail
cd "$(dirname "$0")"
API_PORT=${API_PORT:-5080}
S3_PORT=${S3_PORT:-4569}

[ -d stubs/node_modules ] || (cd stubs && npm ci --no-audit --no-fund --loglevel=error)
build=$(mktemp)
dotnet build AppGruas.slnx -nologo -v q >"$build" || { cat "$build"; exit 1; }
rm -f "$build"

# The AWS SDK's own settings point the app and the API at s3rver, with s3rver's keys.
export AWS_ENDPOINT_URL_S3="http://127.0.0.1:$S3_PORT" AWS_ACCESS_KEY_ID=S3RVER AWS_SECRET_ACCESS_KEY=S3RVER
data=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$data"' EXIT
node stubs/s3.js "$S3_PORT" "$data" >/dev/null &
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls "http://127.0.0.1:$API_PORT" | sed -u 's/^/    [api] /' &
for port in "$S3_PORT" "$API_PORT"; do
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
done
sleep 0.5

dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
