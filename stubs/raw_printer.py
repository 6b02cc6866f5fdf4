#!/usr/bin/env python3
# Stand-in for a network raw printer (Eltron/Zebra label and card printers, Epson receipt
# printers on port 9100). The program sends its printer language (EPL, ZPL, ESC/POS) to the
# port named by its setting (e.g. PortEltronCarte = tcp://127.0.0.1:9100); this server appends
# every byte received to a file, one connection after the other.
# Usage: raw_printer.py OUTPUT_FILE [PORT]
import socket, sys

def main():
    out = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 9100
    s = socket.socket()
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind(("127.0.0.1", port))
    s.listen(5)
    while True:
        c, _ = s.accept()
        with c, open(out, "ab") as f:
            while True:
                b = c.recv(65536)
                if not b:
                    break
                f.write(b)
                f.flush()

if __name__ == "__main__":
    main()
