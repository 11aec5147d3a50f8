#!/usr/bin/env bash
# Starts the web service replacement on http://127.0.0.1:8080/AutoUpdate.asmx: builds the stand-in OMS programs
# into files/, runs AutoUpdate.asmx under fastcgi-mono-server4 behind nginx, and waits until it answers a SOAP call.
# Stop what it started: kill $(cat stubs/run/pids)
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run
for name in OMS_Client OMS_AutoSelfUpdate OMS_UpdateNoticeShow; do
  mcs -nologo -r:Mono.Posix -out:files/$name.exe OmsProgram.cs
done
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9081 > run/fastcgi.log 2>&1 &
echo $! > run/pids
nginx -p "$PWD/" -c "$PWD/nginx.conf" &
echo $! >> run/pids
for i in $(seq 60); do
  if curl -s -H 'Content-Type: text/xml; charset=utf-8' -H 'SOAPAction: "http://tempuri.org/GetOMS_VersionFile"' \
      -d '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body><GetOMS_VersionFile xmlns="http://tempuri.org/"/></soap:Body></soap:Envelope>' \
      http://127.0.0.1:8080/AutoUpdate.asmx | grep -q GetOMS_VersionFileResult; then
    exit 0
  fi
  sleep 1
done
echo "the web service replacement did not answer; see stubs/run/" >&2
exit 1
