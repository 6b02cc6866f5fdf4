#!/usr/bin/env python3
"""Stand-in for the tax-free (détaxe) service of the till (SolPay / POSSoft API), which
piu_ClientApi.ExternalApi.SolPayApi calls at the end of a sale carrying a tax-free payment
(sale screen of 015_Ventes). The program finds it through the setting SolPayURL /
POLARIS_SOLPAY_URL (e.g. http://127.0.0.1:8771).

POST /detax/begin {store, till, date, ticket, saleId, total, lines:[{code, label, qty, amount,
vatRate, vat}]}: a sale whose total is at least MINIMUM is eligible; the refund is the VAT of
its lines less the service's fee (FEE percent of the VAT), rounded to the cent. Answer
{"requestId", "conditions":[{"id":1, "label", "modes":[{"id":"shop"...}, {"id":"card"...}]}]}
with the refund in each mode; a sale under the minimum gets {"requestId":"", "conditions":[]}.
POST /detax/<requestId>/finalise {condition, mode, refunded, saleId}: the condition and mode
must be among those offered, and the amount refunded at the till must be the refund for the
"shop" mode and 0 for the others (else 400); answer {"url": "<base>/form/<requestId>"} and a
line "requestId;saleId;mode;refunded" appended to JOURNAL. GET /form/<requestId>: the form (HTML).

Usage: taxfree_server.py JOURNAL MINIMUM FEE [PORT]   (PORT 0: any free port, printed on stdout)
"""
import json
import sys
import threading
from decimal import ROUND_HALF_UP, Decimal
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

REQUESTS = {}
LOCK = threading.Lock()


def money(v):
    return Decimal(v).quantize(Decimal("0.01"), rounding=ROUND_HALF_UP)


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

    def body(self):
        n = int(self.headers.get("Content-Length", "0"))
        return json.loads(self.rfile.read(n).decode("utf-8") or "{}", parse_float=Decimal)

    def do_POST(self):
        parts = self.path.strip("/").split("/")
        if parts == ["detax", "begin"]:
            sale = self.body()
            total = money(sale.get("total", 0))
            if total < self.server.minimum:
                return self.answer(200, {"requestId": "", "conditions": []})
            vat = money(sum(Decimal(str(l.get("vat", 0))) for l in sale.get("lines", [])))
            refund = money(vat * (Decimal(100) - self.server.fee) / Decimal(100))
            with LOCK:
                rid = "R%06d" % (len(REQUESTS) + 1)
                REQUESTS[rid] = {"refund": refund, "saleId": sale.get("saleId")}
            modes = [{"id": "shop", "label": "Remboursement en magasin", "refundAmount": float(refund)},
                     {"id": "card", "label": "Remboursement sur carte", "refundAmount": float(refund)}]
            return self.answer(200, {"requestId": rid, "conditions": [{"id": 1, "label": "Export hors UE sous 3 mois", "modes": modes}]})
        if len(parts) == 3 and parts[0] == "detax" and parts[2] == "finalise":
            rid, req = parts[1], self.body()
            with LOCK:
                r = REQUESTS.get(rid)
            if r is None:
                return self.answer(404, {"error": "unknown request"})
            mode, refunded = str(req.get("mode", "")), money(req.get("refunded", 0))
            if str(req.get("condition")) != "1" or mode not in ("shop", "card"):
                return self.answer(400, {"error": "unknown condition or mode"})
            if refunded != (r["refund"] if mode == "shop" else Decimal(0)):
                return self.answer(400, {"error": "refunded amount %s, expected %s" % (refunded, r["refund"] if mode == "shop" else 0)})
            with open(self.server.journal, "a", encoding="utf-8") as f:
                f.write("%s;%s;%s;%s\n" % (rid, req.get("saleId"), mode, refunded))
            host = "http://%s:%d" % self.server.server_address[:2]
            return self.answer(200, {"url": host + "/form/" + rid})
        self.answer(404, {"error": "not found"})

    def do_GET(self):
        parts = self.path.strip("/").split("/")
        if len(parts) == 2 and parts[0] == "form" and parts[1] in REQUESTS:
            return self.answer(200, "<html><body>Bordereau de détaxe %s</body></html>" % parts[1], "text/html")
        self.answer(404, {"error": "not found"})


def main():
    srv = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[4]) if len(sys.argv) > 4 else 8771), Handler)
    srv.journal, srv.minimum, srv.fee = sys.argv[1], Decimal(sys.argv[2]), Decimal(sys.argv[3])
    print(srv.server_port, flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
