#!/usr/bin/env bash
# Runs a command inside a network namespace made for it (as root): loopback up and a veth pair,
# ssdp0 10.201.0.1/24 <-> ssdp1 10.201.0.2/24, so the SSDP multicast never reaches this machine's
# own interfaces. It has a PID namespace too, so what the command leaves running ends with it.
#   bash stubs/SsdpResponder/netns-run.sh <command...>
set -euo pipefail
if [ -z "${SSDP_NETNS:-}" ]; then
  exec env SSDP_NETNS=1 unshare --net --pid --fork --mount-proc bash "$0" "$@"
fi
ip link set lo up
ip link add ssdp0 type veth peer name ssdp1
ip addr add 10.201.0.1/24 dev ssdp0
ip addr add 10.201.0.2/24 dev ssdp1
ip link set ssdp0 up
ip link set ssdp1 up
exec "$@"
