"""OAuth 2 sign-in shared by the stand-ins of Dropbox, Unsplash and OneDrive: the authorise page that
shows a code, the token service (authorization_code and refresh_token grants) and the check of the
Bearer token on API calls. Each service keeps its codes and tokens in STATE/signin/SERVICE.json, so
they outlive a restart. An access token lasts --token-lifetime seconds (default 4 hours); touching
STATE/signin/SERVICE.expire expires every access token of that service issued before it (the
refresh tokens stay good), which is how a test or a run makes the program refresh."""
import json
import os
import secrets
import threading
import time

import core
from core import escape

_lock = threading.Lock()


def add_arguments(parser):
    if parser.get_default("token_lifetime") is None:    # several handlers share the option
        parser.add_argument("--token-lifetime", type=int, default=4 * 3600,
                            help="seconds an access token of a service signing in through signin.py lasts")


def _update(service, change, save=True):
    """Runs change(data) on the service's token file under the lock, saves it, returns the result."""
    with _lock:
        path = core.state_path("signin", service + ".json")
        try:
            with open(path) as f:
                data = json.load(f)
        except (OSError, ValueError):
            data = {}
        for key in ("codes", "access", "refresh"):
            data.setdefault(key, {})
        result = change(data)
        if not save:
            return result
        with open(path + ".tmp", "w") as f:
            json.dump(data, f)
        os.replace(path + ".tmp", path)
        return result


def authorise_page(request, service, title):
    """The page the program opens: the user (?user=NAME, default "standin") allows the program and
    is shown the code to paste into it; ?deny=1 refuses and shows no code."""
    if not request.arg("client_id") or not request.arg("redirect_uri"):
        return core.html("<html><body><h1>%s</h1><p>Missing client_id or redirect_uri.</p></body></html>" % escape(title), 400)
    if request.arg("deny") == "1":
        return core.html("<html><body><h1>%s</h1><p>Access refused: no code.</p></body></html>" % escape(title))
    user = request.arg("user") or "standin"
    code = secrets.token_hex(6)
    _update(service, lambda d: d["codes"].__setitem__(code, user))
    return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><p>%s allowed the program access. "
                     "Copy this code into the program:</p><p><code id=\"code\">%s</code></p></body></html>"
                     % (escape(title), escape(title), escape(user), code))


def token(request, service):
    """(status, reply) for a token request: new tokens for a code (used once), or a new access token
    for a refresh token; reply["user"] names the account."""
    lifetime = core.CONFIG["args"].token_lifetime

    def change(data):
        data["access"] = {k: v for k, v in data["access"].items() if time.time() - v["issued"] < lifetime}
        grant = request.arg("grant_type")
        if grant == "authorization_code":
            user = data["codes"].pop(request.arg("code") or "", None)
            refresh = service + "-r-" + secrets.token_hex(16)
            if user is not None:
                data["refresh"][refresh] = user
        elif grant == "refresh_token":
            refresh = request.arg("refresh_token") or ""
            user = data["refresh"].get(refresh)
        else:
            return 400, {"error": "unsupported_grant_type", "error_description": "grant_type %r" % grant}
        if user is None:
            return 400, {"error": "invalid_grant", "error_description": "The code or refresh token is not valid."}
        access = service + "-a-" + secrets.token_hex(16)
        data["access"][access] = {"user": user, "issued": time.time()}
        reply = {"access_token": access, "token_type": "bearer", "expires_in": lifetime, "user": user}
        if grant == "authorization_code":
            reply["refresh_token"] = refresh
        return 200, reply
    return _update(service, change)


def user(request, service):
    """The account of the request's Bearer token, or None (no, unknown or expired token)."""
    path = core.state_path("signin", service + ".expire")
    expired_before = os.path.getmtime(path) if os.path.exists(path) else 0
    entry = _update(service, lambda d: d["access"].get(request.bearer() or ""), False)
    if entry is None or entry["issued"] <= expired_before or \
            time.time() - entry["issued"] > core.CONFIG["args"].token_lifetime:
        return None
    return entry["user"]
