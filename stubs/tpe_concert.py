#!/usr/bin/env python3
"""Stand-in for the card payment terminal (TPE) of the till, spoken to in the Concert protocol
(version 2) by ProtConcert.Tpe (card payments of the sale screen of 015_Ventes).

It listens on TCP (the till's setting OptionTPE.OptionTpe.TpePort.Port = tcp://127.0.0.1:PORT)
and, for each connection, plays the terminal side of Concert v2: ENQ -> ACK, STX message ETX
LRC -> ACK (NAK when the LRC is wrong), EOT; then answers the same way (ENQ, wait ACK, STX
answer ETX LRC, wait ACK, EOT).
The request (28 characters): till (2), amount in cents (8), answer flag, mode, type, currency
(3), private data (10), delay, authorisation. The card of the customer is simulated by a
ceiling: an amount up to CEILING (in cents) is accepted (status "0"), above it refused
(status "7"). The answer (80 characters): till (2), status (1), amount (8), mode (1), report
(55: "CB <authorisation number> <date time>"), currency (3), private data (10).
Each transaction is appended to JOURNAL ("till;amount;currency;status").

Usage: tpe_concert.py JOURNAL CEILING [PORT]   (PORT 0: any free port, printed on stdout)
"""
import socket
import sys
import threading
from datetime import datetime

STX, ETX, EOT, ENQ, ACK, NAK = 2, 3, 4, 5, 6, 0x15


def lrc(data):
    v = 0
    for b in data:
        v ^= b
    return v


def read_byte(conn):
    b = conn.recv(1)
    return b[0] if b else -1


def receive(conn):
    if read_byte(conn) != ENQ:
        return None
    conn.sendall(bytes([ACK]))
    for _ in range(3):
        if read_byte(conn) != STX:
            return None
        body = bytearray()
        while True:
            b = read_byte(conn)
            if b < 0:
                return None
            body.append(b)
            if b == ETX:
                break
        if read_byte(conn) == lrc(body):
            conn.sendall(bytes([ACK]))
            read_byte(conn)  # EOT
            return body[:-1].decode("ascii")
        conn.sendall(bytes([NAK]))
    return None


def send(conn, message):
    conn.sendall(bytes([ENQ]))
    if read_byte(conn) != ACK:
        return False
    body = message.encode("ascii") + bytes([ETX])
    conn.sendall(bytes([STX]) + body + bytes([lrc(body)]))
    ok = read_byte(conn) == ACK
    conn.sendall(bytes([EOT]))
    return ok


def serve(conn, journal, ceiling, counter):
    with conn:
        req = receive(conn)
        if req is None or len(req) < 26:
            return
        till, amount, currency, private = req[0:2], req[2:10], req[13:16], req[16:26]
        status = "0" if int(amount) <= ceiling else "7"
        counter[0] += 1
        report = ("CB %06d %s" % (counter[0], datetime.now().strftime("%Y%m%d%H%M%S"))).ljust(55)[:55]
        send(conn, till + status + amount + "1" + report + currency + private)
        with open(journal, "a", encoding="ascii") as f:
            f.write("%s;%s;%s;%s\n" % (till, amount, currency, status))


def main():
    journal, ceiling = sys.argv[1], int(sys.argv[2])
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 8770
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(("127.0.0.1", port))
    srv.listen(5)
    print(srv.getsockname()[1], flush=True)
    counter = [0]
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=serve, args=(conn, journal, ceiling, counter), daemon=True).start()


if __name__ == "__main__":
    main()
