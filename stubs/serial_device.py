#!/usr/bin/env python3
"""Stand-in for the tunnel and ring lamp terminal on the serial line (Rs232BySerialPort).

Not the device: a plain replacement so that the library's code can run on this machine.
Usage: serial_device.py

Opens a pty pair and prints, as its first line, the path of the pty that SerialPort opens.
Then it prints each frame it reads as hex and answers the frames that Rs232BySerialPort
builds; each answer is header, address, data, then the low byte of the sum of the bytes
before it.
  FE addr b1 b2 sum     (tunnel or ring install)  keeps b1 b2 for addr; answers FE addr 01
  FF addr state sum     (tunnel polling)          state 00 first clears addr; answers FF addr b1 b2
  FC addr l1..l4 sum    (ring polling)            answers FC addr l1 l2 l3 l4
  FB addr sum           (device state)            answers FB addr 01 when addr holds an install, else FB addr 00
Any other bytes are sent back unchanged. Every answer goes out at the pace of a 9600 baud line,
one byte each 10 bits' time, as the terminal's own line sends it.
"""
import os
import time
import tty

LENGTHS = {0xFE: 5, 0xFF: 4, 0xFC: 7, 0xFB: 3}
BYTE_TIME = 10 / 9600
installed = {}


def send(data):
    start = time.monotonic()
    for index in range(len(data)):
        time.sleep(max(0.0, start + index * BYTE_TIME - time.monotonic()))
        os.write(master, data[index:index + 1])


def answer(frame):
    header, address = frame[0], frame[1]
    if header == 0xFE:
        installed[address] = frame[2:4]
        data = b"\x01"
    elif header == 0xFF:
        if frame[2] == 0x00:
            installed.pop(address, None)
        data = installed.get(address, b"\x00\x00")
    elif header == 0xFC:
        data = frame[2:6]
    else:
        data = b"\x01" if address in installed else b"\x00"
    reply = bytes([header, address]) + data
    return reply + bytes([sum(reply) & 0xFF])


master, slave = os.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
buffer = b""
while True:
    buffer += os.read(master, 1024)
    while buffer:
        length = LENGTHS.get(buffer[0])
        if length is None:
            print(buffer.hex(" ").upper(), flush=True)
            send(buffer)
            buffer = b""
        elif len(buffer) >= length:
            frame, buffer = buffer[:length], buffer[length:]
            print(frame.hex(" ").upper(), flush=True)
            send(answer(frame))
        else:
            break
