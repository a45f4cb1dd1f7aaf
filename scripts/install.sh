#!/usr/bin/env bash
# Installs what the build, the site and the tests need (Mono, FastCGI, nginx, Firebird 3, gcc),
# sets the SYSDBA password and starts Firebird on 127.0.0.1:3050. Does nothing that is already done.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
FB_PASS="${FB_PASS:-masterkey}"
PKGS="mono-complete mono-fastcgi-server4 nginx-light firebird3.0-server firebird3.0-utils gcc"
SUDO=""; [ "$(id -u)" = 0 ] || SUDO="sudo"
missing=""
for p in $PKGS; do dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"; done
if [ -n "$missing" ]; then
  echo "firebird3.0-server shared/firebird/enabled boolean true" | $SUDO debconf-set-selections
  echo "firebird3.0-server shared/firebird/sysdba_password/first_install password $FB_PASS" | $SUDO debconf-set-selections
  $SUDO apt-get update -qq
  $SUDO apt-get install -y -qq --no-install-recommends $missing
fi
fb_up() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
if ! fb_up; then
  echo "ALTER USER SYSDBA PASSWORD '$FB_PASS';" | $SUDO isql-fb -q -user SYSDBA /var/lib/firebird/3.0/system/security3.fdb || true
  $SUDO service firebird3.0 start
  for i in $(seq 1 40); do fb_up && break; sleep 0.5; done
fi
fb_up && echo "firebird up on 127.0.0.1:3050"
