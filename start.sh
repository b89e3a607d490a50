#!/usr/bin/env bash
# Starts the server stubs (stubs/) and the app at http://127.0.0.1:5080; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
(cd stubs && exec dotnet run) &
stubs=$!
trap 'kill $stubs 2>/dev/null' EXIT
dotnet run --project src/CrowdSafeMap --urls http://127.0.0.1:5080
