#!/usr/bin/env bash
# Instala Firebird 3 (paquete de Debian), lo arranca con su guardian y crea la base con el esquema.
# Sin systemd: fbguard -daemon -forever. Vuelve a crear la base en cada corrida.
set -euo pipefail
cd "$(dirname "$0")/.."
SUDO=$([ "$(id -u)" = 0 ] || echo sudo)
if ! command -v isql-fb >/dev/null || [ ! -x /usr/sbin/fbguard ]; then
  $SUDO apt-get update
  $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y firebird3.0-server
fi
pgrep -x fbguard >/dev/null || $SUDO /usr/sbin/fbguard -daemon -forever
for i in $(seq 1 30); do (echo > /dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done
. /etc/firebird/3.0/SYSDBA.password
BD=/var/lib/firebird/3.0/data/${FB_DATABASENAME:-ixvavik.fdb}
$SUDO rm -f "$BD"
echo "CREATE DATABASE '127.0.0.1:$BD' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD' DEFAULT CHARACTER SET UTF8;" | isql-fb -q
isql-fb -q -user SYSDBA -password "$ISC_PASSWORD" "127.0.0.1:$BD" -i SharedIxvavik/sql/schema.sql
echo "Base creada: $BD"
