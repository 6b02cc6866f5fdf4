#!/usr/bin/env python3
"""Stand-in for the program's UPDATE SERVER (the maker's server that publishes new versions).

Serves the versions published in a folder: every file named Polaris-<version>.zip (or .exe) in
RELEASES_DIR is a published version. GET /versions?from=X answers the published versions above
X, lowest first, one per line (the protocol LienSGBDM.GestionMiseAJour reads).
The program finds it through the setting UpdateServerURL (e.g. http://127.0.0.1:8765).

Usage: update_server.py RELEASES_DIR [PORT]   (PORT 0: any free port, printed on stdout)
"""
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs

RELEASE = re.compile(r"^Polaris-(\d+(?:\.\d+){1,3})\.(zip|exe)$")


def key(v):
    return tuple(int(x) for x in v.split("."))


def published(folder):
    out = []
    for name in os.listdir(folder):
        m = RELEASE.match(name)
        if m:
            out.append(m.group(1))
    return out


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") != "/versions":
            self.send_error(404)
            return
        frm = parse_qs(url.query).get("from", ["0.0"])[0]
        try:
            base = key(frm)
        except ValueError:
            self.send_error(400, "bad version")
            return
        above = sorted((v for v in published(self.server.folder) if key(v) > base), key=key)
        body = "".join(v + "\n" for v in above).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    folder = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8765
    srv = HTTPServer(("127.0.0.1", port), Handler)
    srv.folder = folder
    print(srv.server_address[1], flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
