#!/usr/bin/env bash
# Builds everything and runs the tests against the backend replacement (stubs/FlowApi) on loopback.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${FLOW_TEST_PORT:-5090}
DATA=$(mktemp -d)
dotnet build stubs/FlowApi/FlowApi.csproj -v q -nologo
stubs/FlowApi/bin/Debug/net10.0/FlowApi --port "$PORT" --data "$DATA/server" > "$DATA/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true; rm -rf "$DATA"' EXIT
export FLOW_API_URL="http://127.0.0.1:$PORT/"
export FLOW_SERVER_LOG="$DATA/server.log"  # the e-mails the server prints (tests open their links)
for i in $(seq 1 60); do curl -s -o /dev/null "$FLOW_API_URL" && break; sleep 0.5; done
dotnet test tests/Flow.Maui.Tests/Flow.Maui.Tests.csproj -nologo "$@"
