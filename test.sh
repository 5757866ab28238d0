#!/usr/bin/env bash
# Builds the solution and runs every test; installs the Debian packages the tests need first.
set -euo pipefail
cd "$(dirname "$0")"
need=()
for pkg in snmp snmpd iproute2; do
  dpkg -s "$pkg" >/dev/null 2>&1 || need+=("$pkg")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet test PowerAssist.slnx
