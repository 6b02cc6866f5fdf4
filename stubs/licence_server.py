#!/usr/bin/env python3
"""Stand-in for the maker's licence server (licence-validation service), which the program asks
before it accepts a barcode device that its licence does not list (014 OPN.cs: action
device-check, and device-change for a device swap).

It ALWAYS REFUSES: a well-formed request (action, licence_id, passphrase, type and serial / old
and new) gets "NOK"; a request missing one of them or with another action gets "ERR".
The program finds it through the setting LicenceServerURL / POLARIS_LICENCE_URL
(e.g. http://127.0.0.1:8767), which replaces the licence host written in the code.

Usage: licence_server.py [PORT]   (PORT 0: any free port, printed on stdout)
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

NEEDED = {
    "device-check": ("licence_id", "passphrase", "type", "serial"),
    "device-change": ("licence_id", "passphrase", "type", "old", "new"),
}


def answer(query):
    q = parse_qs(query, keep_blank_values=True)
    action = (q.get("action") or [""])[0]
    if action not in NEEDED:
        return "ERR"
    for name in NEEDED[action]:
        if not (q.get(name) or [""])[0]:
            return "ERR"
    return "NOK"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = answer(urlparse(self.path).query).encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8767
    server = HTTPServer(("127.0.0.1", port), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
