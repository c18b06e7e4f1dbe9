#!/usr/bin/env python3
"""Stand-in for the two update servers: serves SITE_DIR over HTTP (HEAD and GET, 404 for what is
not there) on 127.0.0.1:PORT. With USER:PASS it also stands in for the proxy in front of them:
a request in proxy form without Basic Proxy-Authorization for USER:PASS gets 407.
python3 stubs/update_server.py PORT SITE_DIR [USER:PASS]"""
import base64
import functools
import sys
import urllib.parse
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

port, site = int(sys.argv[1]), sys.argv[2]
auth = "Basic " + base64.b64encode(sys.argv[3].encode()).decode() if len(sys.argv) > 3 else None


class Handler(SimpleHTTPRequestHandler):
    def from_proxy(self):
        if "://" not in self.path:
            return True
        if auth is not None and self.headers.get("Proxy-Authorization") != auth:
            self.send_response(407)
            self.send_header("Proxy-Authenticate", 'Basic realm="update proxy"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return False
        url = urllib.parse.urlsplit(self.path)
        self.path = url.path + ("?" + url.query if url.query else "")
        return True

    def do_GET(self):
        if self.from_proxy():
            super().do_GET()

    def do_HEAD(self):
        if self.from_proxy():
            super().do_HEAD()


ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=site)).serve_forever()
