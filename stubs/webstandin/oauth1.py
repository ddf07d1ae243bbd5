"""OAuth 1.0a (RFC 5849, HMAC-SHA1) for the stand-ins of services that sign requests with it (Flickr,
SmugMug): signature checks against the consumer secret and the token secret, and the three-legged
sign-in (request token, an authorise page showing a verifier, access token). Tokens are kept in
STATE/oauth1-<service>.json so that a restarted stand-in still knows them; its "old" part holds each
user's token of the service's sign-in from before OAuth, which the service may trade for an access token."""
import base64
import hashlib
import hmac
import json
import re
import secrets
import threading
import time
import urllib.parse

import core
from core import escape

_lock = threading.Lock()


def enc(value):
    return urllib.parse.quote(value, safe="-._~")


def header_params(request):
    """The oauth_* parameters of the Authorization header (decoded), or {}."""
    auth = request.headers.get("Authorization") or ""
    if not auth.startswith("OAuth "):
        return {}
    return {urllib.parse.unquote(k): urllib.parse.unquote(v)
            for k, v in re.findall(r'([\w.~%-]+)="([^"]*)"', auth[6:]) if k != "realm"}


def signature(method, base_uri, params, consumer_secret, token_secret):
    """Base64 HMAC-SHA1 over METHOD&uri&sorted-encoded-parameters (params: (name, value) pairs)."""
    pairs = sorted((enc(k), enc(v)) for k, v in params)
    base = "&".join([method.upper(), enc(base_uri), enc("&".join("%s=%s" % p for p in pairs))])
    key = "%s&%s" % (enc(consumer_secret), enc(token_secret or ""))
    return base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()


class Service:
    """One service's consumer (key and secret) and its tokens."""

    def __init__(self, name, consumer_key, consumer_secret):
        self.name, self.consumer_key, self.consumer_secret = name, consumer_key, consumer_secret

    def _load(self):
        try:
            with open(core.state_path("oauth1-%s.json" % self.name)) as f:
                return json.load(f)
        except (OSError, ValueError):
            return {"request": {}, "access": {}}

    def _save(self, data):
        with open(core.state_path("oauth1-%s.json" % self.name), "w") as f:
            json.dump(data, f, indent=1)

    def check(self, request, token_kind="access"):
        """(oauth params, error): the request's OAuth signature checked; its token must be a known
        token of token_kind ("access", "request", or None for none). error is None when valid."""
        params = header_params(request)
        if not params:
            return params, "no OAuth Authorization header"
        if params.get("oauth_consumer_key") != self.consumer_key:
            return params, "unknown oauth_consumer_key %r" % params.get("oauth_consumer_key")
        if params.get("oauth_signature_method") != "HMAC-SHA1":
            return params, "unsupported oauth_signature_method"
        if abs(int(params.get("oauth_timestamp") or 0) - time.time()) > 600:
            return params, "oauth_timestamp refused"
        token_secret = None
        if token_kind:
            entry = self._load()[token_kind].get(params.get("oauth_token") or "")
            if entry is None:
                return params, "unknown or expired oauth_token"
            token_secret = entry["secret"]
        signed = [(k, v) for k, v in request.query_list + request.form_list()]
        signed += [(k, v) for k, v in params.items() if k != "oauth_signature"]
        base_uri = "%s%s" % (request.base, request.raw_path)
        expected = signature(request.method, base_uri, signed, self.consumer_secret, token_secret)
        if not hmac.compare_digest(expected, params.get("oauth_signature", "")):
            return params, "oauth_signature invalid (expected %s)" % expected
        return params, None

    def user(self, token):
        """The user name an access token was issued to."""
        entry = self._load()["access"].get(token)
        return entry and entry["user"]

    # ------------------------------------------------ the three legs
    def request_token(self, request):
        params, error = self.check(request, None)
        if error:
            return core.text(401, "oauth_problem=signature_invalid&oauth_problem_advice=" + enc(error))
        token, secret = secrets.token_hex(16), secrets.token_hex(16)
        with _lock:
            data = self._load()
            data["request"][token] = {"secret": secret, "callback": params.get("oauth_callback", "oob"),
                                      "verifier": "%06d" % secrets.randbelow(10 ** 6), "time": time.time()}
            self._save(data)
        return core.Response(200, "oauth_callback_confirmed=true&oauth_token=%s&oauth_token_secret=%s" % (token, secret),
                             "application/x-www-form-urlencoded")

    def authorise_page(self, request, user, service_title, query=False):
        """The page the user is sent to: it signs in as user and shows the verifier to copy, or with
        query the parameters the browser would end at on the callback (oauth_token, oauth_verifier)."""
        entry = self._load()["request"].get(request.arg("oauth_token") or "")
        if entry is None:
            return core.html("<html><body><h1>%s</h1><p>This sign-in link is unknown or has expired.</p>"
                             "</body></html>" % escape(service_title), 400)
        return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><p>Signed in as <b>%s</b>. "
                         "Background Switcher may now read your photos.</p><p>Copy this verification code into the "
                         "program:</p><p><code id=\"code\">%s</code></p></body></html>"
                         % (escape(service_title), escape(service_title), escape(user), escape(
                             "oauth_token=%s&oauth_verifier=%s" % (request.arg("oauth_token"), entry["verifier"]) if query else entry["verifier"])))

    def access_token(self, request, user):
        """Exchanges a request token and its verifier for an access token (the reply's fields)."""
        params, error = self.check(request, "request")
        with _lock:
            data = self._load()
            entry = data["request"].get(params.get("oauth_token") or "")
            if error is None and (entry is None or params.get("oauth_verifier") != entry["verifier"]):
                error = "oauth_verifier does not match"
            if error:
                return None, core.text(401, "oauth_problem=" + enc(error))
            del data["request"][params["oauth_token"]]
            fields = self._issue(data, user)
            self._save(data)
        return fields, None

    def _issue(self, data, user):
        token, secret = secrets.token_hex(16), secrets.token_hex(16)
        data["access"][token] = {"secret": secret, "user": user}
        return {"oauth_token": token, "oauth_token_secret": secret}

    # ------------------------------------------------ tokens from before OAuth
    def keep_old_tokens(self, users):
        """Gives every user (name: fields kept beside the token) an old token, once."""
        with _lock:
            data = self._load()
            old = data.setdefault("old", {})
            for user, fields in users.items():
                old.setdefault(user, dict(fields, token=secrets.token_hex(16)))
            self._save(data)

    def exchange_old_token(self, old_token):
        """The fields of a new access token for the user of an old token, or None when it is unknown."""
        with _lock:
            data = self._load()
            for user, entry in data.get("old", {}).items():
                if entry["token"] == old_token:
                    fields = self._issue(data, user)
                    self._save(data)
                    return fields
        return None
