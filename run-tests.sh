#!/usr/bin/env bash
# Builds NAssess, its stand-ins and its tests, and runs every test, with the local SMTP server
# (127.0.0.1:2525, as TestNAssess/App.config names it) that the e-mail tests send to.
set -euo pipefail
cd "$(dirname "$0")"
export NASSESS_SMTP_LOG="$PWD/TestNAssess/bin/smtp.log"
mkdir -p TestNAssess/bin
if (echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null; then echo "127.0.0.1:2525 is taken: stop the server that holds it." >&2; exit 1; fi
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 > "$NASSESS_SMTP_LOG" 2>&1 &
smtp=$!
trap 'kill $smtp 2>/dev/null' EXIT
for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.2; done
kill -0 $smtp 2>/dev/null || { cat "$NASSESS_SMTP_LOG"; echo "The SMTP server did not start." >&2; exit 1; }
dotnet test TestNAssess/TestNAssess.csproj "$@"
