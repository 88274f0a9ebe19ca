#!/usr/bin/env python3
"""Stand-in for a OneFS cluster's Platform REST API (the NAS cluster IsilonAudit.exe talks to).

Serves, over HTTPS on 127.0.0.1 only, the six calls OneFsClient makes:
  GET/PUT /platform/1/audit/settings   (the settings are kept in memory; a PUT changes them)
  GET     /platform/1/zones
  GET     /platform/1/cluster/config
  GET     /platform/1/protocols/smb/shares?limit=N
  GET     /platform/2/protocols/nfs/aliases?limit=N
Every request must carry HTTP Basic credentials matching the data file's "user"/"password".
Every answer, errors included, has Content-Type application/json; errors are {"errors":[{"code","message"}]}.
The certificate is self-signed with CN=isilon-standin (made with openssl at start), which is what the client accepts.

Usage: python3 onefs_standin.py --data onefs-data.json [--port 0]
Prints "listening on https://127.0.0.1:PORT" once it accepts connections (port 0 picks a free one).
"""
import argparse
import base64
import copy
import json
import os
import shutil
import ssl
import subprocess
import sys
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

SETTINGS_FIELDS = ("audited_zones", "cee_server_uris", "config_auditing_enabled", "hostname",
                   "protocol_auditing_enabled")


class Cluster:
    def __init__(self, data):
        self.user = data["user"]
        self.password = data["password"]
        self.settings = copy.deepcopy(data["settings"])
        self.zones = data.get("zones", [])
        self.cluster_config = data.get("cluster_config", {})
        self.shares = data.get("shares", [])
        self.aliases = data.get("aliases", [])
        self.lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    cluster = None  # set in main

    def log_message(self, fmt, *args):
        sys.stderr.write("onefs-standin: " + (fmt % args) + "\n")

    def answer(self, status, body=None):
        raw = b"" if body is None else json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        if raw:
            self.wfile.write(raw)

    def error(self, status, code, message):
        self.answer(status, {"errors": [{"code": code, "message": message}]})

    def authorized(self):
        header = self.headers.get("Authorization", "")
        if not header.startswith("Basic "):
            return False
        try:
            user, _, password = base64.b64decode(header[6:]).decode("utf-8").partition(":")
        except ValueError:
            return False
        return user == self.cluster.user and password == self.cluster.password

    def read_body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(length) if length else b""

    def route(self, method):
        body = self.read_body()
        url = urlsplit(self.path)
        path = "/" + url.path.strip("/")
        query = parse_qs(url.query)
        if not self.authorized():
            self.error(401, "AEC_UNAUTHORIZED", "Authorization required")
            return
        c = self.cluster
        listings = {
            "/platform/1/protocols/smb/shares": ("shares", c.shares),
            "/platform/2/protocols/nfs/aliases": ("aliases", c.aliases),
        }
        if path == "/platform/1/audit/settings":
            if method == "GET":
                with c.lock:
                    self.answer(200, {"settings": copy.deepcopy(c.settings)})
            elif method == "PUT":
                self.put_settings(body)
            else:
                self.error(405, "AEC_METHOD_NOT_ALLOWED", "Method %s not allowed on %s" % (method, path))
        elif method != "GET":
            self.error(405, "AEC_METHOD_NOT_ALLOWED", "Method %s not allowed on %s" % (method, path))
        elif path == "/platform/1/zones":
            self.answer(200, {"zones": c.zones, "total": len(c.zones)})
        elif path == "/platform/1/cluster/config":
            self.answer(200, c.cluster_config)
        elif path in listings:
            key, items = listings[path]
            try:
                limit = int(query.get("limit", [len(items)])[0])
            except ValueError:
                self.error(400, "AEC_BAD_REQUEST", "Field: limit has an invalid value")
                return
            self.answer(200, {key: items[:limit], "resume": None, "total": len(items)})
        else:
            self.error(404, "AEC_NOT_FOUND", "Path not found: %s" % path)

    def put_settings(self, body):
        try:
            changes = json.loads(body.decode("utf-8"))
        except ValueError as ex:
            self.error(400, "AEC_BAD_REQUEST", "Invalid JSON: %s" % ex)
            return
        if not isinstance(changes, dict):
            self.error(400, "AEC_BAD_REQUEST", "Expected a JSON object")
            return
        unknown = [k for k in changes if k not in SETTINGS_FIELDS]
        if unknown:
            self.error(400, "AEC_BAD_REQUEST", "Field: %s is not a valid field" % unknown[0])
            return
        with self.cluster.lock:
            for key, value in changes.items():
                # A null list means an empty one; a null name leaves the name as it is.
                if value is None and key in ("audited_zones", "cee_server_uris"):
                    value = []
                if value is not None:
                    self.cluster.settings[key] = value
        self.answer(204)

    def do_GET(self):
        self.route("GET")

    def do_PUT(self):
        self.route("PUT")

    def do_POST(self):
        self.route("POST")

    def do_DELETE(self):
        self.route("DELETE")


def make_certificate(folder):
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365",
                    "-subj", "/O=isilon-standin/CN=isilon-standin", "-keyout", key, "-out", cert],
                   check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    return cert, key


def main():
    parser = argparse.ArgumentParser(description="OneFS Platform API stand-in")
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "onefs-data.json"))
    parser.add_argument("--port", type=int, default=8080)
    args = parser.parse_args()

    with open(args.data, encoding="utf-8") as f:
        Handler.cluster = Cluster(json.load(f))

    folder = tempfile.mkdtemp(prefix="onefs-standin-")
    try:
        cert, key = make_certificate(folder)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
        server.daemon_threads = True
        server.socket = context.wrap_socket(server.socket, server_side=True)
    finally:
        shutil.rmtree(folder, ignore_errors=True)

    print("listening on https://127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
