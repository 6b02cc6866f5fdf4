#!/usr/bin/env python3
"""Stand-in for the Silicon Salad service (the customers' return vouchers), which
piu_ClientApi.ExternalApi.SiliconSaladApi calls at the end of a sale that gave back vouchers
(receipt printing of the sale screen of 015_Ventes, user parameter ParamsSiliconSaladUse). The
program finds it through the user parameter ParamsSiliconSaladAdresseServeur (e.g.
http://127.0.0.1:8773), with ParamSiliconSaladLogin / ParamSiliconSaladPW.

POST /api/customers {"codes": [...]} with header Authorization: Basic LOGIN:PASSWORD: a wrong
account gets 401; else each code is appended as a line to JOURNAL and the answer is
{"received": <number of codes>}.

Usage: siliconsalad_server.py JOURNAL LOGIN PASSWORD [PORT]   (PORT 0: any free port, printed on stdout)
"""
import base64
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def answer(self, code, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path.rstrip("/") != "/api/customers":
            return self.answer(404, {"error": "not found"})
        expected = "Basic " + base64.b64encode((LOGIN + ":" + PASSWORD).encode("utf-8")).decode("ascii")
        if self.headers.get("Authorization", "") != expected:
            return self.answer(401, {"error": "bad account"})
        n = int(self.headers.get("Content-Length", "0"))
        codes = json.loads(self.rfile.read(n).decode("utf-8") or "{}").get("codes", [])
        with LOCK, open(JOURNAL, "a", encoding="utf-8") as j:
            for c in codes:
                j.write(str(c) + "\n")
        self.answer(200, {"received": len(codes)})


def main():
    global JOURNAL, LOGIN, PASSWORD
    JOURNAL, LOGIN, PASSWORD = sys.argv[1], sys.argv[2], sys.argv[3]
    srv = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[4]) if len(sys.argv) > 4 else 8773), Handler)
    print(srv.server_port, flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
