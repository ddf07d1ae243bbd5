#!/usr/bin/env python3
"""webstandin: the ONE stand-in for every web service the program talks to (the photo APIs, their
sign-in services, RSS feeds, the update check). These machines can't reach those services, so the
program is pointed at this server through its own proxy setting (connection settings:
use_custom_proxy true, proxy_address 127.0.0.1, proxy_port = the port this server writes to
--port-file). Python 3 stdlib only; needs the openssl CLI (certificates) and imagemagick's convert
(resized pictures).

It is an HTTP proxy on 127.0.0.1: CONNECT host:443 is answered 200 and the tunnel is wrapped in TLS
with a certificate for that host, signed by a local CA made on first start (STATE/ca.crt, see
--print-ca; Mono trusts it after `update-ca-certificates` with STATE/ca.crt copied into
/usr/local/share/ca-certificates/, or `cert-sync --user STATE/ca.crt` for the HOME the program runs
with). Plain-HTTP absolute-URI requests take the same route. Requests are dispatched on host and
path to one handler module per service; a host no handler claims gets 502.

Handlers: every handlers/<service>.py is loaded at start. A handler module defines
    HOSTS = ["api.example.com", "*.images.example.com"]  # host names (fnmatch patterns)
    PATHS = ["/v1/"]            # optional path prefixes; the longest match wins across handlers
    def handle(request): ...    # core.Request -> core.Response (None: 404)
    def add_arguments(parser)   # optional: its own command-line options (read core.CONFIG["args"])
    def start()                 # optional: called once core.CONFIG is filled, before the server listens
and builds every reply from the request and the photo library (photolib: search by file-name words,
real sizes, resized copies, picture URLs on the handler's own image host). No canned replies.

Usage: python3 server.py [--port N] [--port-file FILE] [--state DIR] [--photos DIR] [--print-ca]
"""
import argparse
import fcntl
import fnmatch
import glob
import importlib.util
import os
import secrets
import signal
import socket
import ssl
import subprocess
import sys
import tempfile
import threading
import traceback
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
sys.path.insert(0, HERE)
sys.dont_write_bytecode = True     # no __pycache__ folders in the source tree
import core  # noqa: E402

HANDLERS = []
_contexts = {}
_contexts_lock = threading.Lock()


# ---------------------------------------------------------------- certificates (openssl CLI)
def _openssl(*args):
    subprocess.run(["openssl"] + list(args), check=True, stdout=subprocess.DEVNULL, stderr=subprocess.PIPE)


def ensure_ca(state):
    """Makes STATE/ca.crt, ca.key and the leaf key once (under a file lock); returns ca.crt."""
    os.makedirs(os.path.join(state, "certs"), exist_ok=True)
    ca_crt = os.path.join(state, "ca.crt")
    with open(os.path.join(state, ".lock"), "w") as lock:
        fcntl.flock(lock, fcntl.LOCK_EX)
        if not os.path.exists(ca_crt):
            _openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-sha256", "-days", "3650",
                     "-keyout", os.path.join(state, "ca.key"), "-out", ca_crt + ".tmp",
                     "-subj", "/O=webstandin/CN=webstandin local CA " + secrets.token_hex(4),
                     "-addext", "basicConstraints=critical,CA:TRUE",
                     "-addext", "keyUsage=critical,keyCertSign,cRLSign")
            _openssl("genpkey", "-algorithm", "RSA", "-pkeyopt", "rsa_keygen_bits:2048",
                     "-out", os.path.join(state, "leaf.key"))
            os.replace(ca_crt + ".tmp", ca_crt)
    return ca_crt


def leaf_context(host):
    """The TLS context for one host: a leaf certificate with subjectAltName, made and cached."""
    with _contexts_lock:
        if host in _contexts:
            return _contexts[host]
        state = core.CONFIG["state"]
        crt = os.path.join(state, "certs", "".join(c if c.isalnum() or c in ".-" else "_" for c in host) + ".crt")
        if not os.path.exists(crt):
            try:
                socket.inet_pton(socket.AF_INET6 if ":" in host else socket.AF_INET, host)
                san = "IP:" + host
            except OSError:
                san = "DNS:" + host
            with tempfile.TemporaryDirectory(dir=state) as tmp:
                csr, ext = os.path.join(tmp, "csr"), os.path.join(tmp, "ext")
                with open(ext, "w") as f:
                    f.write("basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\n"
                            "extendedKeyUsage=serverAuth\nsubjectAltName=%s\n" % san)
                _openssl("req", "-new", "-key", os.path.join(state, "leaf.key"), "-subj", "/CN=" + host[:64], "-out", csr)
                _openssl("x509", "-req", "-in", csr, "-CA", os.path.join(state, "ca.crt"),
                         "-CAkey", os.path.join(state, "ca.key"), "-set_serial", "0x" + secrets.token_hex(12),
                         "-days", "825", "-sha256", "-extfile", ext, "-out", os.path.join(tmp, "crt"))
                os.replace(os.path.join(tmp, "crt"), crt)
        ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        ctx.load_cert_chain(crt, os.path.join(state, "leaf.key"))
        _contexts[host] = ctx
        return ctx


# ---------------------------------------------------------------- dispatch
def load_handlers():
    for path in sorted(glob.glob(os.path.join(HERE, "handlers", "*.py"))):
        name = os.path.splitext(os.path.basename(path))[0]
        if name.startswith("_"):
            continue
        spec = importlib.util.spec_from_file_location("webstandin_" + name, path)
        module = importlib.util.module_from_spec(spec)
        spec.loader.exec_module(module)
        module.NAME = name
        HANDLERS.append(module)


def find_handler(host, path="/"):
    """(handler, claims_host): the handler with the longest matching path prefix for host."""
    best, best_len, host_known = None, -1, False
    for h in HANDLERS:
        if any(fnmatch.fnmatch(host, pattern.lower()) for pattern in h.HOSTS):
            host_known = True
            for prefix in getattr(h, "PATHS", ["/"]):
                if path.startswith(prefix) and len(prefix) > best_len:
                    best, best_len = h, len(prefix)
    return best, host_known


def dispatch(request):
    handler, host_known = find_handler(request.host, request.path)
    if handler is None:
        if host_known:
            return core.text(404, "webstandin: no handler for path %s on host %s" % (request.path, request.host))
        return core.text(502, "webstandin: no stand-in for host %s (hosts served: %s)" % (
            request.host, ", ".join(p for h in HANDLERS for p in h.HOSTS)))
    try:
        response = handler.handle(request)
    except Exception:
        traceback.print_exc()
        return core.text(500, "webstandin: handler %s failed:\n%s" % (handler.NAME, traceback.format_exc()))
    if response is None:
        return core.text(404, "webstandin: %s has nothing at %s" % (handler.NAME, request.url))
    return response


def own_pages(request):
    """Requests to the stand-in itself (http://127.0.0.1:PORT/...): its CA and its handler list."""
    if request.path == "/ca.crt":
        with open(os.path.join(core.CONFIG["state"], "ca.crt"), "rb") as f:
            return core.Response(200, f.read(), "application/x-x509-ca-cert")
    lines = ["webstandin: web stand-in proxy. CA: %s/ca.crt" % request.base, "handlers:"]
    lines += ["  %s: %s %s" % (h.NAME, " ".join(h.HOSTS), " ".join(getattr(h, "PATHS", ["/"]))) for h in HANDLERS]
    return core.text(200 if request.path == "/" else 404, "\n".join(lines))


# ---------------------------------------------------------------- HTTP
class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    timeout = 120

    def __init__(self, sock, address, server, tunnel=None):
        self.tunnel = tunnel                        # (host, port) inside a CONNECT tunnel
        self.rbufsize = -1 if tunnel else 0         # unbuffered before CONNECT: TLS bytes stay in the socket
        super().__init__(sock, address, server)

    def do_CONNECT(self):
        host, colon, port = self.path.rpartition(":")
        if not colon or "]" in port:
            host, port = self.path, "443"
        host = host.strip("[]").lower()
        try:    # every host gets its tunnel, so an unknown host's 502 reaches the client inside it
            ctx = leaf_context(host)
        except Exception as e:
            self.close_connection = True
            return self.send(core.text(502, "webstandin: no certificate for %s: %s" % (host, e)))
        self.wfile.write(b"HTTP/1.1 200 Connection established\r\n\r\n")
        self.close_connection = True
        try:
            tls = ctx.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as e:
            self.log_message("TLS handshake for %s failed: %s (is the CA trusted?)", host, e)
            return
        try:
            Handler(tls, self.client_address, self.server, tunnel=(host, int(port or 443)))
        except (ssl.SSLError, OSError):
            pass
        finally:
            tls.close()

    def do_request(self):
        length = self.headers.get("Content-Length")
        if length:
            body = self.read_exact(int(length))
        elif "chunked" in (self.headers.get("Transfer-Encoding") or "").lower():
            body = self.read_chunked()
        else:
            body = b""
        if self.tunnel:
            scheme, host, port, target = "https", self.tunnel[0], self.tunnel[1], self.path
        elif self.path.startswith(("http://", "https://")):
            u = urllib.parse.urlsplit(self.path)
            scheme, host, port = u.scheme, u.hostname, u.port or (443 if u.scheme == "https" else 80)
            target = urllib.parse.urlunsplit(("", "", u.path or "/", u.query, ""))
        else:
            h = urllib.parse.urlsplit("//" + (self.headers.get("Host") or "127.0.0.1"))
            scheme, host, port, target = "http", h.hostname or "127.0.0.1", h.port or 80, self.path
        request = core.Request(self.command, scheme, host, port, target, self.headers, body)
        if not self.tunnel and not self.path.startswith("http") and \
                request.host in ("127.0.0.1", "localhost") and port == self.server.server_port:
            response = own_pages(request)
        else:
            response = dispatch(request)
        self.log_message('"%s %s" %d %d', self.command, request.url, response.status, len(response.body))
        self.send(response, head=self.command == "HEAD")

    do_GET = do_POST = do_PUT = do_DELETE = do_PATCH = do_HEAD = do_OPTIONS = do_request

    def send(self, response, head=False):
        body, headers = response.encoded(self.headers.get("Accept-Encoding"))
        self.send_response(response.status)
        self.send_header("Content-Type", response.content_type)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        if self.close_connection:
            self.send_header("Connection", "close")
        self.end_headers()
        if not head:
            self.wfile.write(body)
        self.wfile.flush()

    def read_exact(self, n):
        chunks = []
        while n > 0:
            chunk = self.rfile.read(n)
            if not chunk:
                break
            chunks.append(chunk)
            n -= len(chunk)
        return b"".join(chunks)

    def read_chunked(self):
        body = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
            if size == 0:
                while self.rfile.readline().strip():
                    pass
                return body
            body += self.read_exact(size)
            self.rfile.readline()

    def log_message(self, fmt, *args):
        sys.stderr.write("webstandin %s %s\n" % (self.log_date_time_string(), fmt % args))

    def log_request(self, code="-", size="-"):
        pass    # do_request logs the full URL instead


class Server(ThreadingHTTPServer):
    daemon_threads = True
    allow_reuse_address = True

    def handle_error(self, request, client_address):
        if not isinstance(sys.exc_info()[1], (ConnectionError, socket.timeout, ssl.SSLError)):
            super().handle_error(request, client_address)


def main():
    parser = argparse.ArgumentParser(description="webstandin: the web services' stand-in (an HTTP/TLS proxy)")
    parser.add_argument("--port", type=int, default=0, help="port to listen on (default: chosen by the OS)")
    parser.add_argument("--port-file", help="file the port is written to once the server listens")
    parser.add_argument("--state", default=os.path.join(HERE, "state"), help="folder of the CA, certificates and caches")
    parser.add_argument("--photos", default=os.path.join(HERE, "photos"), help="folder of the pictures served")
    parser.add_argument("--print-ca", action="store_true", help="make the CA if needed, print the path of ca.crt, exit")
    load_handlers()
    for h in HANDLERS:
        if hasattr(h, "add_arguments"):
            h.add_arguments(parser)
    args = parser.parse_args()
    core.CONFIG.update(state=os.path.abspath(args.state), photos=os.path.abspath(args.photos), args=args)
    ca = ensure_ca(core.CONFIG["state"])
    if args.print_ca:
        print(ca)
        return
    for h in HANDLERS:
        if hasattr(h, "start"):
            h.start()
    server = Server(("127.0.0.1", args.port), Handler)
    port = server.server_address[1]
    if args.port_file:
        with open(args.port_file + ".tmp", "w") as f:
            f.write("%d\n" % port)
        os.replace(args.port_file + ".tmp", args.port_file)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    sys.stderr.write("webstandin: listening on 127.0.0.1:%d, CA %s, handlers: %s\n" % (
        port, ca, ", ".join(h.NAME for h in HANDLERS)))
    try:
        server.serve_forever()
    finally:
        try:    # only our own port file: another server may have written its own since
            with open(args.port_file) as f:
                if f.read().strip() == str(port):
                    os.remove(args.port_file)
        except (OSError, TypeError):
            pass


if __name__ == "__main__":
    main()
