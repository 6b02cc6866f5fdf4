#!/usr/bin/env python3
"""Stand-in for the route /api/Ticket of the program's web API (the dematerialised receipt),
which piu_ClientApi.ClientApi.Ticket.ClientTicket calls from the sale screen of 015_Ventes
(the address is SGBDM.Replicateur.WebAPI.WebServiceURI + "/api/Ticket").

POST /api/Ticket/TicketActif {noTicket, Signature, Montant} (header "Session": the session token,
required): the first call for a receipt registers it and gives it a PIN of 4 digits not in use;
every call answers the receipt with its PIN and Activer (true once the customer fetched it). A
call for a known receipt with another signature is refused (409).
GET /t/<PIN>: what the customer's phone opens (the QR code of the PIN): the receipt's number and
amount as HTML; the receipt is then active. An unknown PIN: 404.

Usage: webticket_server.py [PORT]   (PORT 0: any free port, printed on stdout)
"""
import json
import random
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

TICKETS = {}  # noTicket -> dict
PINS = {}     # pin -> noTicket
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def answer(self, code, body, ctype="application/json"):
        data = (json.dumps(body) if ctype == "application/json" else body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path.rstrip("/") != "/api/Ticket/TicketActif":
            return self.answer(404, {"error": "not found"})
        if not self.headers.get("Session"):
            return self.answer(401, {"error": "no session"})
        n = int(self.headers.get("Content-Length", "0"))
        t = json.loads(self.rfile.read(n).decode("utf-8") or "{}")
        no = int(t.get("noTicket", 0))
        with LOCK:
            cur = TICKETS.get(no)
            if cur is None:
                pin = random.choice([p for p in range(1000, 10000) if p not in PINS])
                cur = {"noTicket": no, "Signature": t.get("Signature", ""), "Montant": t.get("Montant", 0), "CodePin": pin, "Activer": False}
                TICKETS[no] = cur
                PINS[pin] = no
            elif cur["Signature"] != t.get("Signature", ""):
                return self.answer(409, {"error": "signature differs"})
            return self.answer(200, dict(cur))

    def do_GET(self):
        parts = self.path.strip("/").split("/")
        if len(parts) == 2 and parts[0] == "t" and parts[1].isdigit():
            with LOCK:
                no = PINS.get(int(parts[1]))
                if no is None:
                    return self.answer(404, {"error": "unknown PIN"})
                t = TICKETS[no]
                t["Activer"] = True
            return self.answer(200, "<html><body>Ticket %d : %.2f</body></html>" % (no, float(t["Montant"])), "text/html")
        self.answer(404, {"error": "not found"})


def main():
    srv = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8772), Handler)
    print(srv.server_port, flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
