"""Vladstudio (Vladstudio.cs, VladstudioDialog, VladstudioSwitcher), computed from the photo library
and the stand-in's own accounts. Every call needs api_key; the URLs are URLsAndKeys':
  POST VladTokenURL (/v2/account/api/getTokens.php)  form email, password: {"token": keycode};
                                                    401 {"error"} for a wrong e-mail or password
  GET VladUserURL (/account.php)?keycode=           {"email", "premium"}; 401 for no or an unknown keycode
  GET VladKeywordsURL (/api/v2/wallpaper/keywords)  {"keywords": the words of the account's wallpapers}
  GET VladWallpapersURL (/api/v3/wallpaper/query/edsWP/list)[?keycode=&keyword=]
                                                    {"wallpapers": [{id, title, link, thumbnail,
                                                    fullsize, free}]}
  /photos/FILE?w=  the pictures;  /wallpaper/?ID  a wallpaper's page
The free wallpapers are the 1st, 3rd, 5th, ... picture in file-name order; a free account (and no
keycode) gets only those, a premium one all. Accounts: ACCOUNTS below, or the JSON object of
STATE/vladstudio/accounts.json ({"email": {"password": "..", "premium": true}}) when it exists. Only
an account whose data has "premium": true is premium."""
import hashlib
import json
import os
import urllib.parse

import core
import photolib
from core import escape, quoteattr

HOSTS = ["vladstudio.com", "www.vladstudio.com"]
ACCOUNTS = {"free@example.com": {"password": "free"}, "premium@example.com": {"password": "premium", "premium": True}}
TOKEN, USER, KEYWORDS, WALLPAPERS = (urllib.parse.urlsplit(core.resx(name, default)).path for name, default in (
    ("VladTokenURL", "https://vladstudio.com/v2/account/api/getTokens.php"), ("VladUserURL", "https://vladstudio.com/account.php"),
    ("VladKeywordsURL", "https://vladstudio.com/api/v2/wallpaper/keywords"),
    ("VladWallpapersURL", "https://vladstudio.com/api/v3/wallpaper/query/edsWP/list")))


def _accounts():
    path = os.path.join(core.CONFIG["state"], "vladstudio", "accounts.json")
    if os.path.exists(path):
        with open(path) as f:
            return json.load(f)
    return ACCOUNTS


def _keycode(email, account):
    return hashlib.md5(("vladstudio:%s:%s" % (email, account.get("password"))).encode()).hexdigest()[:20]


def _account(keycode):
    """(email, account) of a keycode, or (None, None)."""
    for email, account in _accounts().items():
        if keycode and _keycode(email, account) == keycode:
            return email, account
    return None, None


def _error(status, message):
    return core.json_reply({"error": message}, status)


def _wallpapers(premium):
    """(photo, free) of every wallpaper the account may have."""
    return [(p, i % 2 == 0) for i, p in enumerate(photolib.all_photos()) if premium or i % 2 == 0]


def handle(request):
    if request.path.startswith("/photos/"):
        return photolib.serve(request)
    if request.path == "/wallpaper/":
        p = photolib.get(request.query_string)
        return p and core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s></body></html>" % (
            escape(p.title), escape(p.title), quoteattr(photolib.url(request.base, p, 1024))))
    if request.path not in (TOKEN, USER, KEYWORDS, WALLPAPERS):
        return None
    if not request.arg("api_key"):
        return _error(403, "Missing api_key")
    if request.path == TOKEN:
        email = (request.arg("email") or "").strip().lower()
        account = _accounts().get(email)
        if request.method != "POST" or account is None or account.get("password") != request.arg("password"):
            return _error(401, "Wrong e-mail or password")
        return core.json_reply({"token": _keycode(email, account)})
    email, account = _account(request.arg("keycode"))
    if request.arg("keycode") and account is None:
        return _error(401, "Unknown keycode, please sign in again")
    premium = bool(account) and account.get("premium") is True
    if request.path == USER:
        return core.json_reply({"email": email, "premium": premium}) if account else _error(401, "Sign in first")
    wallpapers = _wallpapers(premium)
    if request.path == KEYWORDS:
        return core.json_reply({"keywords": sorted({w for p, _ in wallpapers for w in p.words})})
    keyword = request.arg("keyword")
    return core.json_reply({"wallpapers": [
        {"id": str(p.number), "title": p.title, "link": "%s/wallpaper/?%s" % (request.base, p.id), "free": free,
         "thumbnail": photolib.url(request.base, p, 300), "fullsize": photolib.url(request.base, p)}
        for p, free in wallpapers if p.matches(keyword)]})
