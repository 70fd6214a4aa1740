#!/usr/bin/env bash
# Stand-in for the serial QR/barcode scanner (a device): a virtual serial pair made with socat.
# The program (or a test) opens one end as its port; codes typed into the other end arrive
# there as a scanner sends them, each followed by CR.
#
#   scanner.sh pair BASE         make BASE-app (the program's port) and BASE-device; runs until killed
#   scanner.sh scan BASE CODE    type CODE + CR into BASE-device
set -euo pipefail

case "${1:-}" in
    pair)
        exec socat pty,raw,echo=0,link="$2-app" pty,raw,echo=0,link="$2-device"
        ;;
    scan)
        printf '%s\r' "$3" > "$2-device"
        ;;
    *)
        echo "usage: $0 pair BASE | scan BASE CODE" >&2
        exit 2
        ;;
esac
