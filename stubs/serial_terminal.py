#!/usr/bin/env python3
"""Stand-in for a serial barcode terminal (Opticon OPL/OPH, Denso PHL, Cipherlab CPT) that the
program downloads through its block protocol (014 SaisieCodeBarres.Communication.ComPortable).

It opens a pseudo-terminal, links its device name to LINK (a name the program's serial port list
shows, e.g. /dev/ttyUSB9; the program's setting ParamsFiltrePort keeps it off the real ports), and
plays the terminal's side of the protocol with the lines of FILE as the terminal's memory:
  - to "READ<CR>" (the program looking for the terminal) it answers "ACK<CR>", then
  - sends each line of FILE as one block: the sequence number as one byte (0 to 9, then 0 again),
    the line in ASCII, the checksum as two hexadecimal digits (sum of the sequence byte and the
    data bytes, modulo 256), then CR; it waits for "ACK<CR>" before the next block and sends the
    same block again on "NAK<CR>" (at most 10 times);
  - ends with "OVER<CR>".
The file's lines are what a terminal holds: the kind and count ("INV3", "TRA2", "LIV2", "RF2"),
the date (dd/MM/yyyy), the label (supplier code), the store code, then "CODEqQUANTITY" lines
(for a transfer, a "dSSScDDD" line names the sending and receiving stores).
One download per run; the link is removed at the end.

Usage: serial_terminal.py FILE [LINK]     (prints "ready" once the link exists)
"""
import os, sys, tty, time, select


def bloc(seq, data):
    raw = bytes([seq]) + data.encode("ascii")
    return raw + ("%02X" % (sum(raw) & 0xFF)).encode("ascii") + b"\r"


def lire_ligne(fd, timeout):
    buf = b""
    fin = time.time() + timeout
    while time.time() < fin:
        r, _, _ = select.select([fd], [], [], 0.2)
        if not r:
            continue
        c = os.read(fd, 1)
        if not c:
            break
        if c == b"\r":
            return buf.decode("ascii", "replace")
        buf += c
    return None


def main():
    lignes = [l.rstrip("\r\n") for l in open(sys.argv[1], encoding="ascii")]
    lien = sys.argv[2] if len(sys.argv) > 2 else "/dev/ttyUSB9"
    maitre, esclave = os.openpty()
    tty.setraw(esclave)
    tty.setraw(maitre)
    if os.path.lexists(lien):
        os.remove(lien)
    os.symlink(os.ttyname(esclave), lien)
    print("ready", flush=True)
    try:
        # The program looks for the terminal.
        while True:
            l = lire_ligne(maitre, 120)
            if l is None:
                return 1
            if l.endswith("READ"):
                os.write(maitre, b"ACK\r")
                break
        seq = 0
        for ligne in lignes:
            b = bloc(seq, ligne)
            for _ in range(10):
                os.write(maitre, b)
                rep = lire_ligne(maitre, 20)
                while rep is not None and rep.endswith("READ"):
                    rep = lire_ligne(maitre, 20)
                if rep is not None and rep.startswith("ACK"):
                    break
            else:
                return 2
            seq = (seq + 1) % 10
        os.write(maitre, b"OVER\r")
        # Lets the program read the end and close the port.
        time.sleep(20)
        return 0
    finally:
        try:
            os.remove(lien)
        except OSError:
            pass


if __name__ == "__main__":
    sys.exit(main())
