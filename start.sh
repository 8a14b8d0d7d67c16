#!/usr/bin/env bash
# Builds the add-in and starts it in the host program that plays Outlook; commands are read from standard input.
set -euo pipefail
cd "$(dirname "$0")"
mailbox=$(realpath "${1:-stubs/Host/example-mailbox.xml}")
dotnet build stubs/Host/Host.csproj -nologo -v q >&2
cd stubs/Host/bin/Debug/net48
MONO_IOMAP=all exec xvfb-run -a mono OutlookHost.exe "$mailbox"
