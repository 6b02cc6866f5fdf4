#!/usr/bin/env python3
"""Stand-in for the MAIL SERVER (SMTP relay) the program sends its e-mails through (results of
scheduled tasks, exported files as attachments...).

Speaks the part of SMTP that a mail client uses (EHLO/HELO, MAIL FROM, RCPT TO, DATA, RSET, NOOP,
QUIT) and, instead of relaying, writes every message it receives to MAIL_DIR as one .eml file
(the raw message as sent, attachments included), named by arrival order.
The program finds it through the settings SmtpHost and SmtpPort (or POLARIS_SMTP_HOST/PORT).

Usage: smtp_server.py MAIL_DIR [PORT]   (PORT 0: any free port, printed on stdout)
"""
import os
import socketserver
import sys
import threading

COUNTER = [0]
LOCK = threading.Lock()


class Handler(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode("ascii"))
        self.wfile.flush()

    def handle(self):
        self.reply("220 stand-in SMTP ready")
        sender, rcpts = None, []
        while True:
            raw = self.rfile.readline()
            if not raw:
                return
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            verb = line[:4].upper()
            if verb == "EHLO":
                self.wfile.write(b"250-stand-in\r\n250-8BITMIME\r\n250 SMTPUTF8\r\n")
                self.wfile.flush()
            elif verb == "HELO":
                self.reply("250 stand-in")
            elif verb == "MAIL":
                sender, rcpts = line[10:].strip(), []
                self.reply("250 OK")
            elif verb == "RCPT":
                if sender is None:
                    self.reply("503 MAIL first")
                    continue
                rcpts.append(line[8:].strip())
                self.reply("250 OK")
            elif verb == "DATA":
                if not rcpts:
                    self.reply("503 RCPT first")
                    continue
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                data = []
                while True:
                    raw = self.rfile.readline()
                    if not raw or raw in (b".\r\n", b".\n"):
                        break
                    if raw.startswith(b".."):
                        raw = raw[1:]
                    data.append(raw)
                with LOCK:
                    COUNTER[0] += 1
                    name = os.path.join(self.server.mail_dir, "%06d.eml" % COUNTER[0])
                with open(name, "wb") as f:
                    f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (sender, ", ".join(rcpts))).encode("utf-8"))
                    f.write(b"".join(data))
                sender, rcpts = None, []
                self.reply("250 OK queued")
            elif verb == "RSET":
                sender, rcpts = None, []
                self.reply("250 OK")
            elif verb == "NOOP":
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("502 Command not implemented")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    if len(sys.argv) < 2:
        print(__doc__)
        sys.exit(2)
    mail_dir = sys.argv[1]
    os.makedirs(mail_dir, exist_ok=True)
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 2525
    srv = Server(("127.0.0.1", port), Handler)
    srv.mail_dir = mail_dir
    print(srv.server_address[1], flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
