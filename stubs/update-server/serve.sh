#!/usr/bin/env bash
# Stand-in for the update server: serves version.txt and the placeholder installer in www/
# on loopback. Usage: serve.sh [PORT]   (default 8000)
cd "$(dirname "$0")/www"
exec python3 -m http.server --bind 127.0.0.1 "${1:-8000}"
