"""The web stand-in's handler API: the request a handler gets, the response it returns, and the
settings every handler can read (CONFIG). See server.py for how handlers plug in."""
import gzip
import json
import os
import urllib.parse
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

CONFIG = {}     # filled by server.py: state (folder), photos (folder), args (argparse namespace)


class Request:
    """One HTTP request as the program sent it, through the proxy (or straight to the server)."""

    def __init__(self, method, scheme, host, port, target, headers, body):
        self.method = method
        self.scheme = scheme            # "https" inside a CONNECT tunnel, else "http"
        self.host = host.lower()
        self.port = port
        self.headers = headers          # email.message.Message: case-insensitive .get(name)
        self.body = body
        parts = urllib.parse.urlsplit(target)
        self.path = urllib.parse.unquote(parts.path) or "/"
        self.raw_path = parts.path or "/"
        self.query_string = parts.query
        self.query_list = urllib.parse.parse_qsl(parts.query, keep_blank_values=True)
        self.query = dict(self.query_list)   # first value wins below, last here; see arg()
        default_port = 443 if scheme == "https" else 80
        self.base = "%s://%s%s" % (scheme, self.host, "" if port == default_port else ":%d" % port)
        self.url = self.base + target

    def arg(self, name, default=None):
        """The first value of a query parameter (or of a form field in a form-encoded body)."""
        for k, v in self.query_list + self.form_list():
            if k == name:
                return v
        return default

    def form_list(self):
        if "application/x-www-form-urlencoded" in (self.headers.get("Content-Type") or ""):
            return urllib.parse.parse_qsl(self.body.decode("utf-8", "replace"), keep_blank_values=True)
        return []

    def json(self):
        """The body parsed as JSON, or None."""
        try:
            return json.loads(self.body.decode("utf-8")) if self.body else None
        except ValueError:
            return None

    def bearer(self):
        """The token of an "Authorization: Bearer X" header, or None."""
        auth = self.headers.get("Authorization") or ""
        return auth[7:].strip() if auth.lower().startswith("bearer ") else None


class Response:
    def __init__(self, status=200, body=b"", content_type="text/plain; charset=utf-8", headers=None):
        self.status = status
        self.body = body.encode("utf-8") if isinstance(body, str) else body
        self.content_type = content_type
        self.headers = dict(headers or {})

    def encoded(self, accept_encoding):
        """Body and extra headers for the wire; gzip only when the client asked and it is text."""
        headers = dict(self.headers)
        body = self.body
        textual = self.content_type.startswith(("text/", "application/"))
        if textual and len(body) > 256 and "gzip" in (accept_encoding or "").lower():
            body = gzip.compress(body)
            headers["Content-Encoding"] = "gzip"
        return body, headers


def text(status, message):
    return Response(status, message + "\n")


def xml(body, status=200, content_type="application/xml; charset=utf-8"):
    return Response(status, body, content_type)


def html(body, status=200):
    return Response(status, body, "text/html; charset=utf-8")


def json_reply(obj, status=200):
    return Response(status, json.dumps(obj, indent=1), "application/json; charset=utf-8")


def redirect(location, status=302):
    return Response(status, "", headers={"Location": location})


_resx = None


def resx(name, default=None):
    """A value of the program's src/Properties/URLsAndKeys.resx (the URLs it calls), or default."""
    global _resx
    if _resx is None:
        path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "src", "Properties", "URLsAndKeys.resx")
        try:
            _resx = {d.get("name"): d.findtext("value") for d in ET.parse(path).getroot().iter("data")}
        except (OSError, ET.ParseError):
            _resx = {}
    return _resx.get(name) or default


def state_path(*parts):
    """A file or folder under the state folder (its parent folders created)."""
    path = os.path.join(CONFIG["state"], *parts)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    return path


__all__ = ["CONFIG", "Request", "Response", "text", "xml", "html", "json_reply", "redirect",
           "state_path", "resx", "escape", "quoteattr"]
