#!/usr/bin/env bash
# Installs (Debian packages) and starts what BrasaLia talks to on this machine: the Firebird 3
# server with the brasalia database, an SMTP server that drops each mail into a Maildir, and the
# ExternalApis stand-in for the outside HTTPS services. Running it again does no harm.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
db=/var/lib/firebird/3.0/data/brasalia.fdb
mail=/var/tmp/brasalia/mail

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_port() {
    for _ in $(seq 1 120); do listening "$1" && return 0; sleep 0.5; done
    echo "start.sh: nothing listens on port $1" >&2; return 1
}

if ! command -v isql-fb >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
    echo "firebird3.0-server shared/firebird/enabled boolean true" | debconf-set-selections
    echo "firebird3.0-server shared/firebird/sysdba_password/first_install password masterkey" | debconf-set-selections
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq firebird3.0-server firebird3.0-utils python3-aiosmtpd openssl ca-certificates >/dev/null
fi

# Firebird
if ! listening 3050; then
    mkdir -p /run/firebird3.0 && chown firebird:firebird /run/firebird3.0
    su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon -forever"
fi
wait_port 3050
if [ ! -f "$db" ]; then
    { echo "CREATE DATABASE 'localhost:$db' USER 'SYSDBA' PASSWORD 'masterkey' DEFAULT CHARACTER SET UTF8;"
      cat "$root/src/Database/Schema/brasalia.sql"; } | isql-fb -q -bail
fi

# SMTP: every mail lands as a file in $mail/new
if ! listening 2525; then
    mkdir -p "$mail/tmp" "$mail/new" "$mail/cur"
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$mail" >/var/tmp/brasalia/smtp.log 2>&1 &
fi
wait_port 2525
# ExternalApis: the outside services' names point at this machine, over one trusted certificate
hosts="integracao.homolog.api.4sales.example integracao.api.4sales.example app.gofind.online control-api.example"
grep -q "control-api.example" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts
certs=/var/tmp/brasalia/certs
if [ ! -f "$certs/apis.crt" ]; then
    mkdir -p "$certs"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=BrasaLia ExternalApis" \
        -addext "subjectAltName=$(printf 'DNS:%s,' $hosts | sed 's/,$//')" \
        -keyout "$certs/apis.key" -out "$certs/apis.crt" 2>/dev/null
    cp "$certs/apis.crt" /usr/local/share/ca-certificates/brasalia-apis.crt
    update-ca-certificates >/dev/null 2>&1
fi
if ! listening 443; then
    dotnet build "$here/ExternalApis" -o /var/tmp/brasalia/externalapis -v q -nologo >/dev/null
    (cd /var/tmp/brasalia/externalapis && nohup dotnet ExternalApis.dll >/var/tmp/brasalia/externalapis.log 2>&1 &)
fi
wait_port 443
echo "start.sh: Firebird on 3050, SMTP on 2525, ExternalApis on 80 and 443"
