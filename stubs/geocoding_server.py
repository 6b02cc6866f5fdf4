#!/usr/bin/env python3
"""Stand-in for the GEOCODING SERVICE the task "Localisation de villes" asks for the coordinates of
towns (torbeZo.GeoLocalisation).

Answers GET /search?postalcode=..&city=..&country=..&countrycodes=..&format=json like a
Nominatim-style service: a JSON list of places [{"lat": "..", "lon": "..", "display_name": ..}],
empty when the town is unknown. The places come from a gazetteer file (CSV, ';' separated:
postal code;town;ISO country code;latitude;longitude). A place matches when its postal code is the
one asked, its town name is the one asked once accents, case, hyphens and apostrophes are set
aside, and, when a country code is asked, its country code.
The program finds it through the setting GeocodingURL (or POLARIS_GEOCODING_URL).

Usage: geocoding_server.py GAZETTEER_CSV [PORT]   (PORT 0: any free port, printed on stdout)
"""
import csv
import json
import re
import sys
import unicodedata
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs


def norm(s):
    s = unicodedata.normalize("NFKD", s or "")
    s = "".join(c for c in s if not unicodedata.combining(c))
    s = re.sub(r"[-'’_.]", " ", s.lower())
    s = re.sub(r"\bst\b", "saint", s)
    return " ".join(s.split())


def load(path):
    places = []
    with open(path, encoding="utf-8") as f:
        for row in csv.reader(f, delimiter=";"):
            if len(row) < 5 or row[0].startswith("#"):
                continue
            places.append({"cp": row[0].strip(), "ville": row[1].strip(), "iso": row[2].strip().lower(),
                           "lat": row[3].strip(), "lon": row[4].strip()})
    return places


PLACES = []


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") != "/search":
            self.send_error(404)
            return
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        cp, ville, iso = q.get("postalcode", "").strip(), norm(q.get("city", "")), q.get("countrycodes", "").strip().lower()
        found = [p for p in PLACES
                 if p["cp"] == cp and norm(p["ville"]) == ville and (not iso or p["iso"] == iso)]
        limit = int(q.get("limit", "10") or 10)
        body = json.dumps([{"lat": p["lat"], "lon": p["lon"], "display_name": "%s %s" % (p["cp"], p["ville"])}
                           for p in found[:limit]]).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    PLACES.extend(load(sys.argv[1]))
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8766
    srv = HTTPServer(("127.0.0.1", port), Handler)
    print(srv.server_address[1], flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
