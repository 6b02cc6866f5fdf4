#!/usr/bin/env python3
"""Stand-in for the SMS PROVIDER the mailings send their SMS campaigns through
(Vega.PolarisMailing.SendSMS / AccountsClient, address given by ralrifen_Systeme.IMail.UMessageSMS).

A small REST API over HTTP, the customer's account named in the path and authenticated by HTTP
Basic (customer code : pass phrase of the licence):
  GET  /accounts/CODE/balance                  -> {"balance": credits}
  POST /accounts/CODE/campaigns                -> the campaign created from
       {"name", "message", "mailmerge", "sendDate", "auto"}: the mail merge is "Portable;Field..."
       then one line a recipient (';' separated, values quoted CSV style); each recipient's text is
       the message with its #Field# replaced, "STOP 36000" appended. A number that is not an
       international mobile number (+ then 8 to 15 digits) is refused (kept as invalid). The
       credits are the SMS parts of each text (GSM 7-bit: 160 chars, 153 a part when longer;
       otherwise 70 / 67); refused (402) when the account lacks them. auto: scheduled at once,
       otherwise a draft.
  POST /accounts/CODE/campaigns/ID/schedule    -> the draft scheduled
  POST /accounts/CODE/campaigns/ID/cancel      -> cancelled, its credits given back (not once sent)
  GET  /accounts/CODE/campaigns?from=&to=      -> the campaigns created between the two dates
  GET  /accounts/CODE/campaigns/ID/invalid     -> [{"tel", "code": "NumeroInvalide" | "Stop"}]
  GET  /accounts/CODE/blacklist                -> the numbers that answered STOP, one a line
  DELETE /accounts/CODE/blacklist (multipart "file": numbers one a line) -> those taken off.
A scheduled campaign is "Sent" once its send date has passed.

The data live in DATA_DIR:
  accounts.txt   CODE;PASSPHRASE;CREDITS a line (rewritten as credits are used)
  replies.txt    CODE;NUMBER;TEXT a line: the answers received from phones (TEXT STOP: blacklist)
  campaigns/ID.json  each campaign, with the texts of its recipients.
The program finds it through the setting SmsApiURL (or POLARIS_SMS_URL).

Usage: sms_server.py DATA_DIR [PORT]   (PORT 0: any free port, printed on stdout)
"""
import base64
import csv
import email.parser
import email.policy
import io
import json
import os
import re
import sys
import threading
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs, unquote

DATA = "."
LOCK = threading.Lock()
GSM7 = set("@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà")
GSM7_EXT = set("^{}\\[~]|€\f")
NUMBER = re.compile(r"^\+[1-9][0-9]{7,14}$")


def now():
    return datetime.now(timezone.utc)


def parse_date(s):
    if not s:
        return now()
    s = s.strip().replace("Z", "+00:00")
    d = datetime.fromisoformat(s)
    return d if d.tzinfo else d.replace(tzinfo=timezone.utc)


def iso(d):
    return d.astimezone(timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")


def parts(text):
    """SMS parts (credits) of a text."""
    if all(c in GSM7 or c in GSM7_EXT for c in text):
        n = sum(2 if c in GSM7_EXT else 1 for c in text)
        return 1 if n <= 160 else -(-n // 153)
    n = len(text.encode("utf-16-le")) // 2
    return 1 if n <= 70 else -(-n // 67)


def read_accounts():
    acc = {}
    path = os.path.join(DATA, "accounts.txt")
    if os.path.exists(path):
        with open(path, encoding="utf-8") as f:
            for line in f:
                p = line.rstrip("\n").split(";")
                if len(p) >= 3 and p[0] and not p[0].startswith("#"):
                    acc[p[0]] = {"pass": p[1], "credits": int(p[2])}
    return acc


def write_accounts(acc):
    with open(os.path.join(DATA, "accounts.txt"), "w", encoding="utf-8") as f:
        for code, a in acc.items():
            f.write("%s;%s;%d\n" % (code, a["pass"], a["credits"]))


def read_replies():
    path = os.path.join(DATA, "replies.txt")
    rows = []
    if os.path.exists(path):
        with open(path, encoding="utf-8") as f:
            for line in f:
                p = line.rstrip("\n").split(";", 2)
                if len(p) == 3:
                    rows.append(p)
    return rows


def write_replies(rows):
    with open(os.path.join(DATA, "replies.txt"), "w", encoding="utf-8") as f:
        for r in rows:
            f.write(";".join(r) + "\n")


def campaigns_dir():
    d = os.path.join(DATA, "campaigns")
    os.makedirs(d, exist_ok=True)
    return d


def load_campaign(cid):
    path = os.path.join(campaigns_dir(), "%d.json" % cid)
    if not os.path.exists(path):
        return None
    with open(path, encoding="utf-8") as f:
        return json.load(f)


def save_campaign(c):
    with open(os.path.join(campaigns_dir(), "%d.json" % c["id"]), "w", encoding="utf-8") as f:
        json.dump(c, f, ensure_ascii=False, indent=1)


def all_campaigns(code):
    out = []
    for name in os.listdir(campaigns_dir()):
        if name.endswith(".json"):
            c = load_campaign(int(name[:-5]))
            if c and c["account"] == code:
                out.append(c)
    return sorted(out, key=lambda c: c["id"])


def status(c):
    if c["status"] == "Scheduled" and parse_date(c["sendDate"]) <= now():
        c["status"] = "Sent"
        save_campaign(c)
    return c["status"]


def public(c):
    return {"id": c["id"], "name": c["name"], "status": status(c), "sendDate": c["sendDate"],
            "recipients": len(c["messages"]), "invalid": len(c["refused"]), "points": c["points"]}


def merge(message, mailmerge):
    rows = list(csv.reader(io.StringIO(mailmerge.replace("\r", "")), delimiter=";"))
    if not rows:
        return [], []
    head = rows[0]
    texts, refused = [], []
    for row in rows[1:]:
        if not row or not row[0].strip():
            continue
        tel = row[0].strip().replace(" ", "")
        if not NUMBER.match(tel):
            refused.append(tel)
            continue
        text = message
        for i, field in enumerate(head[1:], start=1):
            text = re.sub("#" + re.escape(field) + "#", row[i] if i < len(row) else "", text, flags=re.I)
        text = text + "\nSTOP 36000"
        texts.append({"tel": tel, "text": text, "parts": parts(text)})
    return texts, refused


class Error(Exception):
    def __init__(self, code, message):
        self.code, self.message = code, message


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *a):
        pass

    def answer(self, code, body, ctype="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else (body if isinstance(body, str) else json.dumps(body, ensure_ascii=False)).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def account(self, code, accounts):
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Basic "):
            raise Error(401, "authentification requise")
        user, _, pw = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
        a = accounts.get(code)
        if a is None or user != code or a["pass"] != pw:
            raise Error(401, "compte inconnu ou mot de passe faux")
        return a

    def handle_any(self, method):
        url = urlparse(self.path)
        parts_ = [unquote(p) for p in url.path.strip("/").split("/")]
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        length = int(self.headers.get("Content-Length", "0") or 0)
        raw = self.rfile.read(length) if length else b""
        try:
            with LOCK:
                if len(parts_) < 3 or parts_[0] != "accounts":
                    raise Error(404, "ressource inconnue")
                code = parts_[1]
                accounts = read_accounts()
                acc = self.account(code, accounts)
                res = parts_[2:]
                if res == ["balance"] and method == "GET":
                    return self.answer(200, {"balance": acc["credits"]})
                if res == ["blacklist"] and method == "GET":
                    nums = [r[1] for r in read_replies() if r[0] == code and r[2].strip().upper() == "STOP"]
                    return self.answer(200, "".join(n + "\n" for n in nums), "text/plain; charset=utf-8")
                if res == ["blacklist"] and method == "DELETE":
                    msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
                        b"Content-Type: " + self.headers.get("Content-Type", "").encode("latin-1") + b"\r\n\r\n" + raw)
                    text = ""
                    for part in (msg.iter_parts() if msg.is_multipart() else []):
                        if part.get_param("name", header="content-disposition") == "file":
                            text = part.get_payload(decode=True).decode("utf-8")
                    gone = {l.strip() for l in text.splitlines() if l.strip()}
                    write_replies([r for r in read_replies() if not (r[0] == code and r[1] in gone and r[2].strip().upper() == "STOP")])
                    return self.answer(204, b"")
                if res == ["campaigns"] and method == "GET":
                    d1, d2 = parse_date(q.get("from")), parse_date(q.get("to")) if q.get("to") else now()
                    return self.answer(200, [public(c) for c in all_campaigns(code) if d1 <= parse_date(c["created"]) <= d2])
                if res == ["campaigns"] and method == "POST":
                    d = json.loads(raw.decode("utf-8") or "{}")
                    texts, refused = merge(d.get("message", ""), d.get("mailmerge", ""))
                    if not texts:
                        raise Error(400, "aucun destinataire valide")
                    cost = sum(t["parts"] for t in texts)
                    if cost > acc["credits"]:
                        raise Error(402, "crédit insuffisant : %d demandés, %d restants" % (cost, acc["credits"]))
                    acc["credits"] -= cost
                    write_accounts(accounts)
                    ids = [int(n[:-5]) for n in os.listdir(campaigns_dir()) if n.endswith(".json")]
                    c = {"id": max(ids + [0]) + 1, "account": code, "name": d.get("name", ""), "created": iso(now()),
                         "sendDate": iso(parse_date(d.get("sendDate"))), "status": "Scheduled" if d.get("auto") else "Draft",
                         "points": cost, "messages": texts, "refused": refused}
                    save_campaign(c)
                    return self.answer(201, public(c))
                if len(res) >= 2 and res[0] == "campaigns":
                    c = load_campaign(int(res[1])) if res[1].isdigit() else None
                    if c is None or c["account"] != code:
                        raise Error(404, "campagne inconnue")
                    st = status(c)
                    if res[2:] == ["schedule"] and method == "POST":
                        if st != "Draft":
                            raise Error(409, "campagne déjà %s" % st)
                        c["status"] = "Scheduled"
                        save_campaign(c)
                        return self.answer(200, public(c))
                    if res[2:] == ["cancel"] and method == "POST":
                        if st in ("Sent", "Cancelled"):
                            raise Error(409, "campagne déjà %s" % st)
                        c["status"] = "Cancelled"
                        acc["credits"] += c["points"]
                        write_accounts(accounts)
                        save_campaign(c)
                        return self.answer(200, public(c))
                    if res[2:] == ["invalid"] and method == "GET":
                        out = [{"tel": t, "code": "NumeroInvalide"} for t in c["refused"]]
                        if st == "Sent":
                            sent = {m["tel"] for m in c["messages"]}
                            stops = {r[1] for r in read_replies() if r[0] == code and r[2].strip().upper() == "STOP"}
                            out += [{"tel": t, "code": "Stop"} for t in sorted(sent & stops)]
                        return self.answer(200, out)
                    if res[2:] == [] and method == "GET":
                        return self.answer(200, public(c))
                raise Error(404, "ressource inconnue")
        except Error as e:
            self.answer(e.code, {"error": e.message})
        except (ValueError, KeyError) as e:
            self.answer(400, {"error": "requête invalide : %s" % e})

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def do_DELETE(self):
        self.handle_any("DELETE")


def main():
    global DATA
    if len(sys.argv) < 2:
        sys.exit("usage: sms_server.py DATA_DIR [PORT]")
    DATA = sys.argv[1]
    os.makedirs(DATA, exist_ok=True)
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8768
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
