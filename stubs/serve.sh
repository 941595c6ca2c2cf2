#!/usr/bin/env bash
# Stand-in for the print-queue web service: points its host names, and the print server's that
# PrinterManager.CheckServer pings, at this machine in /etc/hosts, then serves the files of
# stubs/service on 127.0.0.1 port 80 (needs root) until that port answers.
here=$(cd "$(dirname "$0")" && pwd)
for host in printsvc.example apps.campus.example prn-barn.campus.example; do
  grep -qE "[[:space:]]$host([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
if ! (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; then
  nohup python3 -m http.server 80 --bind 127.0.0.1 --directory "$here/service" > /dev/null 2>&1 &
  for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null && break
    sleep 0.1
  done
fi
