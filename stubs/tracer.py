#!/usr/bin/env python3
"""Stand-in for the tracers and the Step One/Two blocker on the serial line (a device).

It opens the device end of a serial line (here one end of a socat pty pair), computes a trace
from its arguments (an ellipse of width A and height B in mm, radius 0 pointing right at 3
o'clock, going counterclockwise), sends it in the chosen protocol, answers the program and
prints what came back.

  tracer.py weco|ascii|binary|ftx|oma DEVICE [--job J] [--dbl MM] [--a MM] [--b MM]
  tracer.py blocker DEVICE --job J [--step 1|2] [--first LINE]
"""
import argparse, math, os, select, struct, sys, termios, time, tty

SOM, EOM, ESC, ACK, NAK, RSP, EOT = 22, 25, 27, 6, 21, 23, 4


def radii(a, b, n):
    """n radii of an ellipse A wide and B high, in mm, at even angles from 3 o'clock, counterclockwise."""
    ra, rb = a / 2.0, b / 2.0
    out = []
    for i in range(n):
        t = 2 * math.pi * i / n
        out.append(1.0 / math.sqrt((math.cos(t) / ra) ** 2 + (math.sin(t) / rb) ** 2))
    return out


class Line:
    def __init__(self, path):
        self.fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
        # TCSANOW keeps what the program sent before the device was there (its SOH/STX).
        tty.setraw(self.fd, termios.TCSANOW)

    def send(self, data):
        if isinstance(data, str):
            data = data.encode("ascii")
        while data:
            data = data[os.write(self.fd, data):]

    def read(self, n=1, timeout=60):
        """Reads n bytes, waiting at most timeout seconds in all."""
        got, end = b"", time.time() + timeout
        while len(got) < n:
            if not select.select([self.fd], [], [], max(0, end - time.time()))[0]:
                sys.exit("tracer: timed out, got %r" % got)
            got += os.read(self.fd, n - len(got))
        return got

    def read_until(self, stop, timeout=60):
        got = b""
        while not got.endswith(stop):
            got += self.read(1, timeout)
        return got


def hundredths(r):
    return [int(round(x * 100)) for x in r]


def weco(line, args):
    r = hundredths(radii(args.a, args.b, 512))
    xy = [(v * math.cos(2 * math.pi * i / 512), v * math.sin(2 * math.pi * i / 512)) for i, v in enumerate(r)]
    circ = int(round(sum(math.dist(xy[i], xy[i - 1]) for i in range(512))))
    body = struct.pack("<hhh511h", int(round(args.dbl * 100)), circ, r[0], *r[1:])
    packet = bytearray([SOM])
    for c in body:
        # The program keeps the byte after an ESC with its top bit cleared.
        if c in (SOM, EOM, ESC, 17, 19):
            packet += bytes([ESC, c | 0x80])
        else:
            packet.append(c)
    packet.append(EOM)
    if args.overrun:
        line.send(bytes([SOM]) + bytes([1]) * (len(body) + 10))
    line.send(bytes(packet))
    print("got", line.read(3).hex(" "))


def optronics(line, args, binary):
    start = line.read(1)
    print("got", start.hex())
    values = hundredths(radii(args.a, args.b, 400))
    if args.garbled:
        # First a job whose DBL line is empty and, in ASCII, one with a shape line that is no number.
        line.send("7\r\r" + ("" if binary else "8\rD1800\rX\r"))
    line.send("%s\rD%d\r" % (args.job, round(args.dbl * 100)))
    if binary:
        for v in values:
            line.send(struct.pack("<H", v))
    else:
        line.send("".join("%d\r" % v for v in values))
    print("sent %d values" % len(values))


def ftx(line, args):
    lines = ["JOB %s" % args.job, "DBL %d" % round(args.dbl * 100)]
    if args.garbled:
        # First a job whose DBL line is empty.
        lines = ["JOB 7", "DBL "] + ["%.2f" % x for x in radii(args.a, args.b, 400)] + lines
    for i, x in enumerate(radii(args.a, args.b, 400)):
        if args.stray and i == 200:
            lines.append("STRAY LINE")
        lines.append("%.2f" % x)
    line.send("".join(l + "\r\n" for l in lines))
    print("sent %d lines" % len(lines))


def oma_send(line, text):
    line.send(b"\x1c" + text.replace("\n", "\r\n").encode("ascii") + b"\x1e\x1d")


def oma_exchange(line, text):
    """Sends one packet, waits for the program's ACK and its answer, ACKs that and prints it."""
    oma_send(line, text)
    ack = line.read(1)
    if ack[0] != ACK:
        sys.exit("tracer: no ACK, got %r" % ack)
    answer = line.read_until(b"\x1d")
    line.send(bytes([ACK]))
    print("ACK, answer:", answer.strip(b"\x1c\x1d\x1e").decode("ascii").replace("\r\n", " | "))


def oma(line, args):
    r = hundredths(radii(args.a, args.b, args.points))
    if args.zero:
        r.insert(args.points // 2, 0)
    entries = [str(v) for v in r]
    if args.garbled:
        entries.insert(10, "1x")
    rlines = "".join("R=" + ";".join(entries[i:i + 10]) + "\n" for i in range(0, len(entries), 10))
    fmt = "%d;%d;E;B;F" % (args.format, args.points)
    ini = "ANS=INI\nDEF=VEN;TRACER;1\nTRCFMT=%s\nD=DBL\nD=R\n" % fmt
    oma_exchange(line, "REQ=INI\n")
    if args.refuse:
        # Refuses the answer to the first ANS=INI; the program gives up after the fifth NAK.
        oma_send(line, ini)
        line.read(1)
        for i in range(5):
            line.read_until(b"\x1d")
            line.send(bytes([NAK]))
    oma_exchange(line, ini)
    oma_exchange(line, "REQ=TRACER\nJOB=%s\nTRCFMT=%s\n" % (args.job, fmt))
    dbl = "" if args.garbled else "%.2f" % args.dbl
    oma_exchange(line, "ANS=TRACER\nJOB=%s\nDBL=%s\nTRCFMT=%s\n%s" % (args.job, dbl, fmt, rlines))


def blocker(line, args):
    line.send((args.first or "BL%d" % args.step) + "\r\n")
    reply = line.read(1)
    print("ACK" if reply[0] == ACK else "NAK" if reply[0] == NAK else reply.hex())
    if reply[0] != ACK:
        return
    line.send(args.job + "\r\n")
    first = line.read(1)
    if first[0] == NAK:
        print("NAK")
        return
    text = (first + line.read_until(bytes([EOT]))).decode("ascii")
    for l in text.rstrip("\x04").split("\r\n"):
        if l:
            print(l)
    print("EOT")


def main():
    p = argparse.ArgumentParser()
    p.add_argument("mode", choices=["weco", "ascii", "binary", "ftx", "oma", "blocker"])
    p.add_argument("device")
    p.add_argument("--job", default="JOB1")
    p.add_argument("--dbl", type=float, default=18.0)
    p.add_argument("--a", type=float, default=50.0)
    p.add_argument("--b", type=float, default=40.0)
    p.add_argument("--points", type=int, default=400, help="oma: number of R values")
    p.add_argument("--zero", action="store_true", help="oma: put an R value of 0 among them")
    p.add_argument("--format", type=int, default=1, help="oma: trace format in the TRCFMT lines")
    p.add_argument("--refuse", action="store_true", help="oma: NAK the answer to the first ANS=INI")
    p.add_argument("--garbled", action="store_true", help="ascii, binary, ftx: first a job with an empty DBL line; oma: an empty DBL and an R value that is no number")
    p.add_argument("--stray", action="store_true", help="ftx: put a text line among the values")
    p.add_argument("--overrun", action="store_true", help="weco: first a packet too long, with no EOM")
    p.add_argument("--step", type=int, default=1, help="blocker: 1 or 2")
    p.add_argument("--first", help="blocker: first line to send instead of BL1/BL2")
    args = p.parse_args()
    line = Line(args.device)
    if args.mode == "weco":
        weco(line, args)
    elif args.mode in ("ascii", "binary"):
        optronics(line, args, args.mode == "binary")
    elif args.mode == "ftx":
        ftx(line, args)
    elif args.mode == "oma":
        oma(line, args)
    else:
        blocker(line, args)


if __name__ == "__main__":
    main()
