#!/bin/sh
# Run setup for the fiscal stand-in (as root): makes test certificates with openssl in the given folder
# (default /tmp/iws-certs): ca.crt, server.pfx for the stand-in (mapr.tax.gov.me, localhost, 127.0.0.1),
# kasa.pfx for the cash register (password "test"); has the system and Mono trust ca.crt, and points
# mapr.tax.gov.me at this machine in /etc/hosts.
set -e
dir=${1:-/tmp/iws-certs}
mkdir -p "$dir" && cd "$dir"
pbe="-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=IWS Test CA" -keyout ca.key -out ca.crt \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=mapr.tax.gov.me" -keyout server.key -out server.csr 2>/dev/null
printf "subjectAltName=DNS:mapr.tax.gov.me,DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n" > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile server.ext -out server.crt 2>/dev/null
openssl pkcs12 -export $pbe -in server.crt -inkey server.key -passout pass:test -out server.pfx
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Kasa Test" -keyout kasa.key -out kasa.crt 2>/dev/null
openssl pkcs12 -export $pbe -in kasa.crt -inkey kasa.key -passout pass:test -out kasa.pfx
cp ca.crt /usr/local/share/ca-certificates/iws-test-ca.crt
update-ca-certificates > /dev/null 2>&1 || true
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt > /dev/null 2>&1 || true
grep -q "mapr.tax.gov.me" /etc/hosts || echo "127.0.0.1 mapr.tax.gov.me" >> /etc/hosts
