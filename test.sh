#!/usr/bin/env bash
# Builds the solution and runs every test; installs the Debian packages the tests need first.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v snmpget >/dev/null || need+=(snmp)
[ -x /usr/sbin/snmpd ] || need+=(snmpd)
command -v ip >/dev/null || need+=(iproute2)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet test PowerAssist.slnx
