#!/usr/bin/env python3
"""Stand-in for the Milaren cloud services on 127.0.0.1 (not the real servers): the metrics ingestion
endpoint, the cloud API, the upgrade manifest and downloads, the connectivity ping.
Each service is a module beside this file with ROUTES = [(method, path regex, handler)];
a handler gets (request, match) and returns (status, headers dict, body bytes).
State lives in files under the data folder (--data, default ./stub-data).
Usage: python3 stubs/server/server.py [--port 8808] [--data DIR]"""
import argparse, importlib, os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SERVICES = ["metrics", "cloud", "upgrade"]
DATA = "stub-data"


class Request(BaseHTTPRequestHandler):
    routes = []

    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length) if length else b""
        path = self.path.split("?", 1)[0]
        for method, pattern, handler in self.routes:
            match = re.fullmatch(pattern, path)
            if method == self.command and match:
                status, headers, body = handler(self, match)
                break
        else:
            status, headers, body = 404, {"Content-Type": "application/json"}, b'{"type":"error","status":404,"code":"not_found"}'
        self.send_response(status)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_GET = do_POST = do_PUT = do_DELETE = do_OPTIONS = handle_any


def main():
    global DATA
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8808)
    parser.add_argument("--data", default=DATA)
    args = parser.parse_args()
    DATA = os.path.abspath(args.data)
    sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
    for name in SERVICES:
        if os.path.exists(os.path.join(os.path.dirname(os.path.abspath(__file__)), name + ".py")):
            module = importlib.import_module(name)
            module.DATA = os.path.join(DATA, name)
            os.makedirs(module.DATA, exist_ok=True)
            Request.routes += module.ROUTES
    ThreadingHTTPServer(("127.0.0.1", args.port), Request).serve_forever()


if __name__ == "__main__":
    main()
