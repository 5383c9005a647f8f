#!/usr/bin/env bash
# Builds the example host and the cloud stand-in, starts the cloud stand-in, and runs a session
# (default: example/session-p2.txt) under Xvfb. Run from anywhere: bash example/run.sh [session]
set -euo pipefail
cd "$(dirname "$0")/.."
session="${1:-example/session-p2.txt}"
dotnet build stubs/CloudServices/CloudServices.csproj -v q -nologo
dotnet build example/Pelvotor.Example.csproj -v q -nologo
mono stubs/CloudServices/bin/Debug/net48/CloudServices.exe 5080 &
cloud=$!
trap 'kill $cloud 2>/dev/null || true' EXIT
sleep 1
NWI_API_HOST=http://127.0.0.1:5080 BROWSER=echo MONO_IOMAP=all \
  xvfb-run -a mono example/bin/Debug/net48/Pelvotor.Example.exe "$session"
