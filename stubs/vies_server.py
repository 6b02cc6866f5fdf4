#!/usr/bin/env python3
"""Stand-in for the EU VAT-number check service VIES (REST API of the European Commission,
GET <base>/ms/<COUNTRY>/vat/<NUMBER>), which MetierSociete.Verification calls.

The numbers known as registered are read from a register file (one line per number:
"NUMBER;NAME;ADDRESS", number with its country prefix, e.g. "FR40303265045;ACME SA;1 rue X").
For each request the number is normalised (spaces and dots removed, country prefix added when
missing) and looked up: answer isValid true with the registered name and address, or false.
A number whose prefix is not the country of the path gets userError INVALID_INPUT.
The program finds it through the setting ViesURL / POLARIS_VIES_URL
(e.g. http://127.0.0.1:8766/taxation_customs/vies/rest-api).

Usage: vies_server.py REGISTER_FILE [PORT]   (PORT 0: any free port, printed on stdout)
"""
import json
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote, urlparse


def load_register(path):
    reg = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            line = line.strip()
            if not line or line.startswith("#"):
                continue
            parts = (line.split(";") + ["", ""])[:3]
            reg[parts[0].replace(" ", "").replace(".", "").upper()] = (parts[1], parts[2])
    return reg


class Handler(BaseHTTPRequestHandler):
    register = {}

    def do_GET(self):
        parts = [unquote(p) for p in urlparse(self.path).path.split("/") if p]
        # .../ms/<CC>/vat/<number>
        try:
            i = parts.index("ms")
            country, number = parts[i + 1].upper(), parts[i + 3]
            assert parts[i + 2] == "vat"
        except (ValueError, IndexError, AssertionError):
            self.send_error(404)
            return
        num = number.replace(" ", "").replace(".", "").upper()
        if not num[:2].isalpha():
            num = country + num
        answer = {
            "isValid": False,
            "requestDate": datetime.now(timezone.utc).isoformat(),
            "userError": "VALID",
            "name": "---",
            "address": "---",
            "requestIdentifier": "",
            "originalVatNumber": number,
            "vatNumber": num[2:],
        }
        if num[:2] != country:
            answer["userError"] = "INVALID_INPUT"
        elif num in self.register:
            answer["isValid"] = True
            answer["name"], answer["address"] = self.register[num]
        else:
            answer["userError"] = "INVALID"
        body = json.dumps(answer).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    Handler.register = load_register(sys.argv[1])
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8766
    server = HTTPServer(("127.0.0.1", port), Handler)
    print(server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
