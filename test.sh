#!/usr/bin/env bash
# The one test command: installs s3rver from its lock file if needed, starts it on a free
# loopback port with the sample documents, runs the tests (each starts its own API replacement
# and the app), and stops s3rver.
set -euo pipefail
cd "$(dirname "$0")"
[ -d stubs/node_modules ] || (cd stubs && npm ci --no-audit --no-fund --loglevel=error)
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
data=$(mktemp -d)
node stubs/s3.js "$port" "$data" >/dev/null &
trap 'kill $! 2>/dev/null; rm -rf "$data"' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
# The tests' users' homes and seed variants go in $data too, and go with it.
export TMPDIR="$data/tmp" && mkdir "$TMPDIR"
export AWS_ENDPOINT_URL_S3="http://127.0.0.1:$port" AWS_ACCESS_KEY_ID=S3RVER AWS_SECRET_ACCESS_KEY=S3RVER
dotnet test AppGruas.slnx "$@"
