#!/usr/bin/env python3
"""Stand-in for a DORMELIA device on a serial port, for use inside stubs/sandbox only.

It opens a pseudo-terminal and bind-mounts its slave over the port path (default /dev/ttyS0) in
the sandbox's mount namespace, so that SerialPort.GetPortNames lists it; the mount is undone when
it stops (SIGTERM or SIGINT). It speaks the frame that UniRenlabexManager builds and parses:
0x1F 0x01 0x01, payload length (2 bytes, low first), payload, Modbus CRC16 of all before it (low
byte first). Frames with a bad CRC get no answer. To "&5001=0" it answers its configuration; it
answers the update commands as DfuPresenter expects them, and its next configuration reports the
version it was flashed with. It prints "ready" once the port is in place, then "> " and each
request it takes, so a test can see what it was sent.
"""
import argparse
import os
import signal
import subprocess
import sys
import time
import tty

HEAD = b"\x1f\x01\x01"


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def frame(payload):
    body = HEAD + len(payload).to_bytes(2, "little") + payload
    return body + crc16(body).to_bytes(2, "little")


def frames(buffer):
    """Takes whole frames off the front of buffer (a bytearray); yields each good payload."""
    while True:
        start = buffer.find(HEAD)
        if start < 0:
            del buffer[:max(0, len(buffer) - 2)]
            return
        del buffer[:start]
        if len(buffer) < 5:
            return
        size = int.from_bytes(buffer[3:5], "little")
        if len(buffer) < size + 7:
            return
        body, crc = bytes(buffer[:size + 5]), int.from_bytes(buffer[size + 5:size + 7], "little")
        del buffer[:size + 7]
        if crc16(body) == crc:
            yield body[5:].decode("ascii", "replace")


class Device:
    def __init__(self, args):
        self.type, self.name, self.maker = args.type, args.name, args.maker
        self.version, self.mode = args.version, args.mode
        self.stop_after, self.records = args.stop_after, 0
        self.refuse = args.refuse

    def config(self):
        return "&0001=1&0002=%s&0003=%s&0004=%s&000A=%s&000B=%s" % (
            self.type, self.name, self.version, self.maker, self.mode)

    def unplugged(self):
        return 0 < self.stop_after <= self.records

    def answer(self, message):
        """The answer payload for one request, or None."""
        if message == "&5001=0":
            return self.config()
        fields = dict(part.split("=", 1) for part in message.split("&") if "=" in part)
        command = fields.get("6001")
        if command == self.refuse:                      # a refused step: not acknowledged
            return "&9901=1"
        if command == "0":                              # to bootloader
            return "&9901=0"
        if command == "1":                              # capture
            self.mode = "1"
            return "&9901=0"
        if command == "4":                              # erase
            self.records = 0
            return "&0004=4"
        if command == "3" and "6002" in fields and "6003" in fields:   # write one record
            self.records += 1
            return None if self.unplugged() else "&0004=3"
        if command == "5" and "6005" in fields:        # success: back to run mode
            swapped = int(fields["6005"])              # the version, bytes swapped, in decimal
            self.version = "%02X%02X" % (swapped & 0xFF, swapped >> 8)
            self.mode = "3"
            return "&0004=5"
        return None


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", default="/dev/ttyS0")
    parser.add_argument("--type", default="01", help="device type, 2 hex digits (01 Stark)")
    parser.add_argument("--name", default="STARK")
    parser.add_argument("--maker", default="01", help="maker, 2 hex digits (01 RENLABEX System)")
    parser.add_argument("--version", default="0102", help="major and minor, 2 hex digits each")
    parser.add_argument("--mode", default="3", help="run mode, 1 hex digit (3 normal)")
    parser.add_argument("--stop-after", type=int, default=0,
                        help="stop, as if unplugged, on taking this many records (0: never)")
    parser.add_argument("--refuse", help="update command (its 6001 value) to refuse")
    args = parser.parse_args()
    device = Device(args)

    master, slave = os.openpty()
    tty.setraw(slave)
    created = not os.path.exists(args.port)
    if created:
        open(args.port, "a").close()
    subprocess.run(["mount", "--bind", os.ttyname(slave), args.port], check=True)

    def stop(*_):
        subprocess.run(["umount", "--lazy", args.port])
        if created:
            os.remove(args.port)
        os._exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready", flush=True)

    buffer = bytearray()
    while True:
        buffer += os.read(master, 4096)
        for message in frames(buffer):
            print(">", message, flush=True)
            reply = device.answer(message)
            if device.unplugged():
                stop()
            if reply is not None:
                # A device answers after a few tens of milliseconds; the program discards its
                # input right after it sends.
                time.sleep(0.03)
                os.write(master, frame(reply.encode("ascii")))


if __name__ == "__main__":
    main()
