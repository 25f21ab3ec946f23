#!/usr/bin/env python3
"""Stand-in for a BELNOZA311g or SYTAREN radio module, for the tests only.

It sits on the far end of a pseudo-terminal and answers what the loaders send, as the module's
firmware and boot code do: the running firmware's AT command mode; the text bootloader of each
module (echo, ?, e, r, x with an XModem-CRC receive, d, b); the LPC ISP boot code of a BELNOZA311g
in rescue mode; the STM32 ROM bootloader of a SYTAREN in production mode. Every answer is worked out
from what it receives, into a memory image of the module.

    module_standin.py belnoza|sytaren at|bootloader|lpc|stm32|off [--flash FILE] [--flash-size N]
                      [--refuse KEY]

--refuse stands for a line that garbles one thing: the load to KEY (as the report names loads) is
answered as a corrupted one, every XModem block with NAK and every ISP checksum with RESEND, and
the ISP command KEY is not answered.

The first line it prints is the path of the port to open. When its standard input closes it prints
a JSON report (what was loaded where, erased, protected, booted, and the memory it holds) and ends.
"""
import argparse
import json
import os
import select
import sys
import threading
import tty

SOH, EOT, ACK, NAK = 0x01, 0x04, 0x06, 0x15
STM_ACK, STM_NACK = 0x79, 0x1F
INTERNAL_FLASH = 0x08000000, 0x80000
EXTERNAL_FLASH = 0x80000000
STM_PAGE = 0x800
LPC_UNLOCK_CODE = 23130
LPC_BOOT_CODE = "13"
LPC_PART_ID = "67305253"


class Port:
    """Bytes from the host with time-outs, and writes back to it."""

    def __init__(self, fd):
        self.fd = fd
        self.pending = bytearray()
        self.after_cr = False

    def byte(self, timeout=None):
        if not self.pending:
            ready, _, _ = select.select([self.fd], [], [], timeout)
            if not ready:
                return None
            self.pending += os.read(self.fd, 4096)
        b = self.pending[0]
        del self.pending[0]
        return b

    def read(self, n, timeout):
        data = bytearray()
        while len(data) < n:
            b = self.byte(timeout)
            if b is None:
                return None
            data.append(b)
        return data

    def line(self):
        """One line, ended by CR, LF or CR LF."""
        text = bytearray()
        while True:
            b = self.byte()
            if b == 0x0A and self.after_cr and not text:
                self.after_cr = False
                continue
            self.after_cr = b == 0x0D
            if b in (0x0D, 0x0A):
                return text.decode("latin-1")
            text.append(b)

    def write(self, data):
        if isinstance(data, str):
            data = data.encode("latin-1")
        os.write(self.fd, data)


def crc16(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else crc << 1
            crc &= 0xFFFF
    return crc


def number(text):
    return int(text, 16)


class Module:
    def __init__(self, port, kind, state, flash_size, refuse=None):
        self.port = port
        self.refuse = refuse
        self.kind = kind
        self.state = state
        self.flash_size = flash_size
        self.memory = {}
        self.loads = {}
        self.erased = []
        self.protected = []
        self.booted = []
        self.bauds = []
        self.unprotected = 0

    # memory image
    def write_memory(self, address, data):
        for i, b in enumerate(data):
            self.memory[address + i] = b

    def read_memory(self, address, length):
        return bytes(self.memory.get(address + i, 0xFF) for i in range(length))

    def erase(self, address, length):
        for start, size in (INTERNAL_FLASH, (EXTERNAL_FLASH, self.flash_size)):
            if start <= address and address + length <= start + size:
                for a in [a for a in self.memory if address <= a < address + length]:
                    del self.memory[a]
                self.erased.append([address, length])
                return True
        return False

    def load(self, key, address, data):
        self.loads[key] = data.hex()
        if address is not None:
            self.write_memory(address, data)

    def run(self):
        while True:
            getattr(self, "run_" + self.state)()

    # the firmware: data mode, "///" to AT command mode
    def run_at(self):
        seen = b""
        while seen[-3:] != b"///":
            seen = seen[-2:] + bytes([self.port.byte()])
        while self.state == "at":
            command = self.port.line().strip().upper()
            if command == "AT":
                self.port.write("OK\r\n")
            elif command == "AT*AMDBL=1":
                # A BELNOZA311g takes its bootloader by XModem and runs it; a SYTAREN restarts in
                # the bootloader it holds.
                if self.kind == "belnoza":
                    data = self.xmodem_receive("bootloader")
                    if data is None:
                        return
                    self.load("bootloader", None, data)
                self.state = "bootloader"
            elif command == "ATO":
                return
            elif command:
                self.port.write("ERROR\r\n")

    def xmodem_receive(self, key):
        self.port.write(b"C")
        data = bytearray()
        expected = 1
        errors = 0
        while errors < 10:
            b = self.port.byte(10)
            if b is None:
                return None
            if b == EOT:
                self.port.write(bytes([ACK]))
                return bytes(data)
            if b != SOH:
                errors += 1
                continue
            block = self.port.read(132, 2)
            if block is None or block[0] ^ block[1] != 0xFF or key == self.refuse or \
                    crc16(block[2:130]) != (block[130] << 8 | block[131]):
                errors += 1
                self.port.write(bytes([NAK]))
            elif block[0] == expected:
                data += block[2:130]
                expected = (expected + 1) & 0xFF
                self.port.write(bytes([ACK]))
            elif block[0] == (expected - 1) & 0xFF:
                self.port.write(bytes([ACK]))
            else:
                errors += 1
                self.port.write(bytes([NAK]))
        return None

    # the module's own bootloader: commands echoed, then answered
    def run_bootloader(self):
        prompt = "OWS>" if self.kind == "sytaren" else ""
        while self.state == "bootloader":
            line = self.port.line()
            self.port.write(line + "\r\n")
            words = line.split()
            reply = self.bootloader_command(words) if words else ""
            self.port.write(reply + prompt)

    def bootloader_command(self, words):
        command, args = words[0], words[1:]
        try:
            if command == "?" and not args:
                return "OK\r\n"
            if command == "e" and len(args) == 2:
                return "OK\r\n" if self.erase(number(args[0]), number(args[1])) else "ERROR\r\n"
            if command == "r" and len(args) == 1:
                self.bauds.append(number(args[0]))
                return "OK\r\n"
            if command == "x" and len(args) == 1:
                address = number(args[0])
                data = self.xmodem_receive("%X" % address)
                if data is None:
                    return "ERROR\r\n"
                self.load("%X" % address, address, data)
                return "OK\r\n"
            if command == "d" and len(args) == 2:
                address, length = number(args[0]), number(args[1])
                for line in range(address, address + length, 16):
                    row = self.read_memory(line, 16)
                    self.port.write("%08X: %s\r\n" % (line, "".join("%02X " % b for b in row)))
                return "OK\r\n"
            if command == "b" and len(args) == 1:
                self.booted.append(number(args[0]))
                self.state = "at"
                return ""
        except ValueError:
            pass
        return "ERROR\r\n"

    # LPC ISP boot code (rescue mode of a BELNOZA311g)
    def run_lpc(self):
        while self.port.byte() != ord("?"):
            pass
        self.port.write("Synchronized\r\n")
        while self.port.line().lstrip("?") != "Synchronized":
            pass
        self.port.write("Synchronized\r\nOK\r\n")
        frequency = self.port.line()
        self.port.write(frequency + "\r\nOK\r\n")
        locked = True
        while self.state == "lpc":
            line = self.port.line()
            self.port.write(line + "\r\n")
            words = line.split()
            if not words:
                continue
            command, args = words[0], words[1:]
            if command == self.refuse:
                continue
            if command == "U" and len(args) == 1:
                locked = args[0] != str(LPC_UNLOCK_CODE)
                self.port.write("16\r\n" if locked else "0\r\n")
            elif command == "K":
                self.port.write("0\r\n%s\r\n" % LPC_BOOT_CODE)
            elif command == "J":
                self.port.write("0\r\n%s\r\n" % LPC_PART_ID)
            elif command == "W" and len(args) == 2:
                if locked:
                    self.port.write("15\r\n")
                    continue
                self.port.write("0\r\n")
                address, length = int(args[0]), int(args[1])
                self.load("%X" % address, address, self.lpc_receive("%X" % address, length))
            elif command == "G" and len(args) == 2:
                self.port.write("15\r\n" if locked else "0\r\n")
                if not locked:
                    self.booted.append(int(args[0]))
                    self.state = "bootloader"
            else:
                self.port.write("1\r\n")

    def lpc_receive(self, key, length):
        """uuencoded lines, a checksum after every 20 lines and after the last."""
        data = bytearray()
        while len(data) < length:
            group = bytearray()
            for _ in range(20):
                line = self.port.line()
                self.port.write(line + "\r\n")
                count = (ord(line[0]) - 32) & 0x3F
                values = [(ord(c) - 32) & 0x3F for c in line[1:]]
                decoded = bytearray()
                for i in range(0, len(values) - 3, 4):
                    a, b, c, d = values[i:i + 4]
                    decoded += bytes([(a << 2 | b >> 4) & 0xFF, (b << 4 | c >> 2) & 0xFF, (c << 6 | d) & 0xFF])
                group += decoded[:count]
                if len(data) + len(group) >= length:
                    break
            checksum = self.port.line()
            self.port.write(checksum + "\r\n")
            if checksum.strip() == str(sum(group)) and key != self.refuse:
                data += group
                self.port.write("OK\r\n")
            else:
                self.port.write("RESEND\r\n")
        return bytes(data[:length])

    # STM32 ROM bootloader (production mode of a SYTAREN)
    def run_stm32(self):
        synced = False
        while self.state == "stm32":
            b = self.port.byte()
            if not synced:
                if b == 0x7F:
                    synced = True
                    self.port.write(bytes([STM_ACK]))
                continue
            complement = self.port.byte(1)
            if complement is None or b ^ complement != 0xFF or b not in self.stm32_commands():
                self.port.write(bytes([STM_NACK]))
                continue
            self.port.write(bytes([STM_ACK]))
            synced = self.stm32_commands()[b]()

    def stm32_commands(self):
        return {0x00: self.stm32_get, 0x02: self.stm32_get_id, 0x11: self.stm32_read,
                0x21: self.stm32_go, 0x31: self.stm32_write, 0x43: self.stm32_erase,
                0x63: self.stm32_write_protect, 0x73: self.stm32_write_unprotect}

    def stm32_packet(self, size=None):
        """A packet checked by its XOR checksum; with no size, its first byte N says N+1 follow."""
        if size is None:
            n = self.port.byte(1)
            if n is None:
                return None
            body = bytes([n]) + (self.port.read(n + 1, 1) or b"")
        else:
            body = self.port.read(size, 1) or b""
        checksum = self.port.byte(1)
        x = 0
        for b in body:
            x ^= b
        if size == 1:
            x ^= 0xFF
        ok = checksum is not None and x == checksum
        self.port.write(bytes([STM_ACK if ok else STM_NACK]))
        return body if ok else None

    def stm32_get(self):
        commands = sorted(self.stm32_commands()) + [0x01, 0x92, 0x82]
        self.port.write(bytes([len(commands), 0x22] + commands + [STM_ACK]))
        return True

    def stm32_get_id(self):
        self.port.write(bytes([1, 0x04, 0x14, STM_ACK]))
        return True

    def stm32_address(self):
        body = self.stm32_packet(4)
        return None if body is None else int.from_bytes(body, "big")

    def stm32_read(self):
        address = self.stm32_address()
        if address is not None:
            n = self.stm32_packet(1)
            if n is not None:
                self.port.write(self.read_memory(address, n[0] + 1))
        return True

    def stm32_write(self):
        address = self.stm32_address()
        if address is not None:
            body = self.stm32_packet()
            if body is not None:
                self.write_memory(address, body[1:])
        return True

    def stm32_go(self):
        address = self.stm32_address()
        if address is not None:
            self.booted.append(address)
            if address == INTERNAL_FLASH[0]:
                self.state = "bootloader"
        return True

    def stm32_erase(self):
        body = self.stm32_packet()
        if body is not None:
            for page in body[1:]:
                self.erase(INTERNAL_FLASH[0] + page * STM_PAGE, STM_PAGE)
        return True

    def stm32_write_protect(self):
        body = self.stm32_packet()
        if body is not None:
            self.protected = list(body[1:])
            # Changing the protection restarts the chip, which must be synchronised again.
            return False
        return True

    def stm32_write_unprotect(self):
        self.port.write(bytes([STM_ACK]))
        self.protected = []
        self.unprotected += 1
        return False

    def run_off(self):
        while True:
            self.port.byte()

    def report(self):
        segments = []
        for address in sorted(self.memory):
            if segments and segments[-1][0] + len(segments[-1][1]) == address:
                segments[-1][1].append(self.memory[address])
            else:
                segments.append([address, bytearray([self.memory[address]])])
        return {"state": self.state, "loads": self.loads, "erased": self.erased,
                "protected": self.protected, "unprotected": self.unprotected, "booted": self.booted,
                "bauds": self.bauds, "memory": [[a, bytes(d).hex()] for a, d in segments]}


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("kind", choices=["belnoza", "sytaren"])
    parser.add_argument("state", choices=["at", "bootloader", "lpc", "stm32", "off"])
    parser.add_argument("--flash", help="file holding the external flash's contents")
    parser.add_argument("--flash-size", type=lambda s: int(s, 0), default=0x80000)
    parser.add_argument("--refuse")
    args = parser.parse_args()

    master, slave = os.openpty()
    # The stand-in keeps its own descriptor of the port, so the pseudo-terminal lives on while the
    # loader closes and reopens it.
    tty.setraw(slave)
    module = Module(Port(master), args.kind, args.state, args.flash_size, args.refuse)
    if args.flash:
        with open(args.flash, "rb") as f:
            module.write_memory(EXTERNAL_FLASH, f.read())
    print(os.ttyname(slave), flush=True)
    threading.Thread(target=module.run, daemon=True).start()
    sys.stdin.read()
    print(json.dumps(module.report()), flush=True)


if __name__ == "__main__":
    main()
