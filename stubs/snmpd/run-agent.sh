#!/usr/bin/env bash
# Starts the stand-in SNMP UPS agent in the foreground on 127.0.0.1 (default port 11161).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=$(mktemp -d)
export SNMP_PERSISTENT_DIR="$state"
exec /usr/sbin/snmpd -f -Lo -C -m "" -M /dev/null -c "$here/snmpd.conf" -p "$state/snmpd.pid" "udp:127.0.0.1:${1:-11161}"
