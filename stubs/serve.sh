#!/usr/bin/env bash
# Stand-in for the print-queue web service: points its host names, and the print server's that
# PrinterManager.CheckServer pings, at this machine in /etc/hosts, makes this machine (and Mono,
# through update-ca-certificates) trust a certificate for the service's host names, then serves
# the files of stubs/service over HTTPS on 127.0.0.1 port 443 (needs root) until that port answers.
here=$(cd "$(dirname "$0")" && pwd)
for host in printsvc.example apps.campus.example prn-barn.campus.example; do
  grep -qE "[[:space:]]$host([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
cert=/usr/local/share/ca-certificates/pqueue-stub.crt key=/etc/ssl/private/pqueue-stub.key
if [ ! -f "$cert" ]; then
  mkdir -p "$(dirname "$cert")"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=pqueue-stub -keyout "$key" -out "$cert" \
    -addext "subjectAltName=DNS:printsvc.example,DNS:apps.campus.example" 2> /dev/null
  update-ca-certificates > /dev/null 2>&1
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then
  nohup python3 -c '
import functools, http.server, ssl, sys
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(sys.argv[1], sys.argv[2])
server = http.server.ThreadingHTTPServer(("127.0.0.1", 443), functools.partial(http.server.SimpleHTTPRequestHandler, directory=sys.argv[3]))
server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
server.serve_forever()' "$cert" "$key" "$here/service" > /dev/null 2>&1 &
  for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break
    sleep 0.1
  done
fi
