#!/usr/bin/env python3
"""Stand-in for a Nasuni filer, as NasuniMonitor.dll talks to it, bound to 127.0.0.1 only.

1. The HTTPS management API under /api (self-signed certificate made at start with openssl):
   GET /sysinfo, GET /volumes, GET /volumes/access_points, POST /audit_destinations/amqp, POST /volumes/auditing.
   Answers come from the data file; what is posted is kept (and written to --state as JSON).
   Requests must carry the HTTP Basic login --user/--password, else 401.
2. Once an AMQP destination is posted: an AMQP 0-9-1 client over TLS (certificate not checked) that connects
   to 127.0.0.1:<posted port>, logs in with the posted user and password, opens channel 1 in confirm mode,
   publishes every event of the data file as JSON (exchange and routing key as posted) and waits for each ack,
   then sends a heartbeat, waits for the answer, and closes the channel and the connection.

python3 filer.py --data events.json --user U --password P [--port 8443] [--state state.json]
"""
import argparse
import base64
import json
import os
import socket
import ssl
import struct
import subprocess
import sys
import tempfile
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FRAME_METHOD, FRAME_HEADER, FRAME_BODY, FRAME_HEARTBEAT = 1, 2, 3, 8
FRAME_END = b'\xce'


def log(*args):
    print(*args, flush=True)


# ---- AMQP 0-9-1 client (publishing only) ----

def shortstr(s):
    b = s.encode('utf-8')
    return bytes([len(b)]) + b


def longstr(b):
    return struct.pack('>I', len(b)) + b


def table(d):
    body = b''.join(shortstr(k) + b'S' + longstr(v.encode('utf-8')) for k, v in d.items())
    return longstr(body)


def frame(ftype, channel, payload):
    return struct.pack('>BHI', ftype, channel, len(payload)) + payload + FRAME_END


def method(channel, cls, mth, args=b''):
    return frame(FRAME_METHOD, channel, struct.pack('>HH', cls, mth) + args)


def read_exact(sock, n):
    data = b''
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise EOFError('connection closed by server')
        data += chunk
    return data


def read_frame(sock):
    ftype, channel, size = struct.unpack('>BHI', read_exact(sock, 7))
    payload = read_exact(sock, size)
    if read_exact(sock, 1) != FRAME_END:
        raise ValueError('bad frame end')
    return ftype, channel, payload


def expect_method(sock, cls, mth):
    ftype, channel, payload = read_frame(sock)
    if ftype != FRAME_METHOD or struct.unpack('>HH', payload[:4]) != (cls, mth):
        raise ValueError('expected method %d.%d, got frame %d %r' % (cls, mth, ftype, payload[:4]))
    return payload[4:]


def publish(dest, events):
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_CLIENT)
    ctx.check_hostname = False
    ctx.verify_mode = ssl.CERT_NONE
    port = int(dest.get('port') or 5671)
    deadline = time.time() + 60
    while True:
        try:
            raw = socket.create_connection(('127.0.0.1', port), timeout=30)
            break
        except OSError:
            if time.time() > deadline:
                log('AMQP: no server on 127.0.0.1:%d' % port)
                return
            time.sleep(0.5)
    with ctx.wrap_socket(raw) as sock:
        sock.sendall(b'AMQP\x00\x00\x09\x01')
        expect_method(sock, 10, 10)  # connection.start
        login = b'\x00' + (dest.get('username') or '').encode() + b'\x00' + (dest.get('password') or '').encode()
        sock.sendall(method(0, 10, 11, table({'product': 'filer stand-in'}) + shortstr('PLAIN') + longstr(login) + shortstr('en_US')))
        channel_max, frame_max, heartbeat = struct.unpack('>HIH', expect_method(sock, 10, 30))  # connection.tune
        sock.sendall(method(0, 10, 31, struct.pack('>HIH', channel_max, frame_max, heartbeat)))
        sock.sendall(method(0, 10, 40, shortstr(dest.get('vhost') or '/') + shortstr('') + b'\x00'))
        expect_method(sock, 10, 41)  # connection.open-ok
        sock.sendall(method(1, 20, 10, shortstr('')))
        expect_method(sock, 20, 11)  # channel.open-ok
        sock.sendall(method(1, 85, 10, b'\x00'))
        expect_method(sock, 85, 11)  # confirm.select-ok
        for number, event in enumerate(events, 1):
            body = json.dumps(event).encode('utf-8')
            sock.sendall(method(1, 60, 40, struct.pack('>H', 0) + shortstr(dest.get('exchange') or '') +
                                shortstr(dest.get('routing_key') or '') + b'\x00'))
            # content header: class 60, weight 0, body size, content-type and delivery-mode present
            sock.sendall(frame(FRAME_HEADER, 1, struct.pack('>HHQH', 60, 0, len(body), 0x8000 | 0x1000) +
                               shortstr('application/json') + b'\x02'))
            sock.sendall(frame(FRAME_BODY, 1, body))
            tag, _ = struct.unpack('>QB', expect_method(sock, 60, 80))  # basic.ack
            if tag != number:
                raise ValueError('ack %d for message %d' % (tag, number))
        log('AMQP: published %d events' % len(events))
        sock.sendall(frame(FRAME_HEARTBEAT, 0, b''))
        ftype, _, _ = read_frame(sock)
        if ftype != FRAME_HEARTBEAT:
            raise ValueError('expected heartbeat, got frame %d' % ftype)
        sock.sendall(method(1, 20, 40, struct.pack('>H', 200) + shortstr('done') + struct.pack('>HH', 0, 0)))
        expect_method(sock, 20, 41)  # channel.close-ok
        sock.sendall(method(0, 10, 50, struct.pack('>H', 200) + shortstr('done') + struct.pack('>HH', 0, 0)))
        expect_method(sock, 10, 51)  # connection.close-ok
        log('AMQP: closed')


def publisher(dest, events):
    try:
        publish(dest, events)
    except Exception as e:  # the stand-in keeps serving REST whatever happens here
        log('AMQP: failed: %s' % e)


# ---- HTTPS management API ----

class Filer:
    def __init__(self, data, state_file, user, password):
        self.data = data
        self.state_file = state_file
        self.user = user
        self.password = password
        self.destinations = {}
        self.auditing = {}
        self.lock = threading.Lock()

    def save(self):
        if self.state_file:
            with open(self.state_file + '.tmp', 'w') as f:
                json.dump({'destinations': list(self.destinations.values()),
                           'auditing': list(self.auditing.values())}, f, indent=1)
            os.replace(self.state_file + '.tmp', self.state_file)


def make_handler(filer):
    class Handler(BaseHTTPRequestHandler):
        def log_message(self, fmt, *args):
            pass

        def reply(self, code, value=None):
            body = json.dumps(value).encode('utf-8') if value is not None else b''
            self.send_response(code)
            self.send_header('Content-Type', 'application/json')
            self.send_header('Content-Length', str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def authorized(self):
            expected = 'Basic ' + base64.b64encode(('%s:%s' % (filer.user, filer.password or '')).encode()).decode()
            if self.headers.get('Authorization') == expected:
                return True
            self.reply(401, {'error': 'unauthorized'})
            return False

        def route(self):
            path = self.path.split('?')[0].rstrip('/')
            if not path.startswith('/api/'):
                return None
            return path[len('/api'):]

        def do_GET(self):
            path = self.route()
            log('GET %s' % self.path)
            if path is None or not self.authorized():
                return path is None and self.reply(404, {'error': 'not found'})
            with filer.lock:
                if path == '/sysinfo':
                    self.reply(200, filer.data['sysinfo'])
                elif path == '/volumes':
                    self.reply(200, filer.data['volumes'])
                elif path == '/volumes/access_points':
                    self.reply(200, filer.data.get('access_points', []))
                else:
                    self.reply(404, {'error': 'not found'})

        def do_POST(self):
            path = self.route()
            body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
            if path is None or not self.authorized():
                return path is None and self.reply(404, {'error': 'not found'})
            try:
                value = json.loads(body or b'{}')
            except ValueError:
                return self.reply(400, {'error': 'bad json'})
            with filer.lock:
                if path == '/audit_destinations/amqp':
                    filer.destinations[value.get('name')] = value
                    filer.save()
                    log('POST %s name=%s port=%s' % (self.path, value.get('name'), value.get('port')))
                    threading.Thread(target=publisher, args=(value, filer.data.get('events', [])), daemon=True).start()
                elif path == '/volumes/auditing':
                    filer.auditing[value.get('volume')] = value
                    filer.save()
                    log('POST %s volume=%s enabled=%s' % (self.path, value.get('volume'), value.get('enabled')))
                else:
                    return self.reply(404, {'error': 'not found'})
            self.reply(200, value)

    return Handler


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--data', required=True, help='JSON file: sysinfo, volumes, access_points, events')
    parser.add_argument('--port', type=int, default=8443)
    parser.add_argument('--state', help='file that receives the posted destinations and auditing configs')
    parser.add_argument('--user', required=True)
    parser.add_argument('--password', required=True)
    args = parser.parse_args()

    with open(args.data) as f:
        data = json.load(f)
    certdir = tempfile.mkdtemp(prefix='filer-')
    cert, key = os.path.join(certdir, 'cert.pem'), os.path.join(certdir, 'key.pem')
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '2', '-subj', '/CN=127.0.0.1',
                    '-keyout', key, '-out', cert], check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(cert, key)

    filer = Filer(data, args.state, args.user, args.password)
    filer.save()
    server = ThreadingHTTPServer(('127.0.0.1', args.port), make_handler(filer))
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    log('Filer stand-in on https://127.0.0.1:%d/api' % args.port)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    sys.exit(main())
