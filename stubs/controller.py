#!/usr/bin/env python3
"""Stand-in for the LED light controller that MainControl drives over TCP.

Not the device: a plain replacement so that the library's code can run on this machine.
Usage: controller.py HOST PORT SN

Listens on HOST:PORT and serves several connections at once. What arrives is cut into
STX (0x02) ... ETX (0x03) frames; each frame is printed on its own line as
"HOST <frame text>", with a byte outside printable ASCII written as \\xNN. EPOST is the
heartbeat: printed, never answered. Any other frame ends with two hex characters of LRC:
added to the byte sum of the rest they make 0 mod 256, else the answer is ER. The command
byte follows the address digits: '<' (Get_SN) is answered with SN, every other command
with OK. Answers are plain ASCII.
"""
import socket
import sys
import threading

STX, ETX = 0x02, 0x03


def answer(frame):
    if frame == b"EPOST":
        return None
    body, lrc = frame[:-2], frame[-2:]
    try:
        if (sum(body) + int(lrc, 16)) % 256 != 0:
            return b"ER"
    except ValueError:
        return b"ER"
    command = body.lstrip(b"0123456789")[:1]
    return sn if command == b"<" else b"OK"


def text(frame):
    return "".join(chr(b) if 0x20 <= b < 0x7F else "\\x%02x" % b for b in frame)


def serve(conn):
    buffer = bytearray()
    with conn:
        while True:
            data = conn.recv(4096)
            if not data:
                return
            buffer += data
            while STX in buffer and ETX in buffer[buffer.index(STX):]:
                start = buffer.index(STX)
                end = buffer.index(ETX, start)
                frame = bytes(buffer[start + 1:end])
                del buffer[:end + 1]
                print(host, text(frame), flush=True)
                reply = answer(frame)
                if reply is not None:
                    conn.sendall(reply)


host, port, sn = sys.argv[1], int(sys.argv[2]), sys.argv[3].encode("ascii")
server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
server.bind((host, port))
server.listen(16)
while True:
    conn, _ = server.accept()
    threading.Thread(target=serve, args=(conn,), daemon=True).start()
