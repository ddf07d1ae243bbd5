"""Last.fm (LastFm.cs, LastFmSwitcher.cs, LastFmDialog, AuthorisationDialog): the API at
https://ws.audioscrobbler.com/2.0/ (XML, <lfm status="ok">; errors <lfm status="failed"><error
code="N">), the sign-in page https://www.last.fm/api/auth/?api_key=&cb=&token= (its "allow" link
authorises the token), album pages on www.last.fm and the album art at
https://lastfm.freetls.fastly.net/i/u/{34s,64s,174s,300x300,ar0}/ID.jpg (squares; ar0 the picture).

api_key must be URLsAndKeys.LastFmAPIKey; auth.getSession and any call with a session key (sk) must
carry api_sig = MD5 of the sorted name+value pairs (not api_sig, format, callback) followed by
URLsAndKeys.LastFmSharedSecret. Tokens live an hour and are exchanged once; sessions never expire
(STATE/lastfm.json keeps both).

The account "webstandin", from the photo library: every picture is an album (artist the first word
of its file name, title the rest, art the picture); user.getTopAlbums ranks them by a play count
from their hash; user.getRecentTracks lists the last 120 scrobbles, the i-th most recent a track of
album (7*i mod n), every sixth without art. Pages of `limit` (default 50) with totalPages."""
import hashlib
import json
import math
import secrets
import threading
import time
import urllib.parse

import core
import photolib
from core import escape, quoteattr

HOSTS = ["ws.audioscrobbler.com", "www.last.fm", "lastfm.freetls.fastly.net"]
API_KEY = core.resx("LastFmAPIKey", "")
SECRET = core.resx("LastFmSharedSecret", "")
USER = "webstandin"
ART = "https://lastfm.freetls.fastly.net/i/u/"
SIZES = [("small", "34s", 34), ("medium", "64s", 64), ("large", "174s", 174), ("extralarge", "300x300", 300),
         ("mega", "ar0", None)]
SCROBBLES = 120
_lock = threading.Lock()


class Fail(Exception):
    def __init__(self, code, msg):
        Exception.__init__(self, msg)
        self.code, self.msg = code, msg


def _load():
    try:
        with open(core.state_path("lastfm.json")) as f:
            return json.load(f)
    except (OSError, ValueError):
        return {"tokens": {}, "sessions": {}}


def _save(data):
    with open(core.state_path("lastfm.json"), "w") as f:
        json.dump(data, f, indent=1)


def signature(pairs):
    return hashlib.md5(("".join(k + v for k, v in sorted(pairs) if k not in ("api_sig", "format", "callback"))
                        + SECRET).encode("utf-8")).hexdigest()


# ---------------------------------------------------------------- the albums
def artist(p):
    return p.words[0].capitalize() if p.words else "Unknown"


def album(p):
    return " ".join(w.capitalize() for w in p.words[1:]) or p.title


def mbid(text):
    h = hashlib.md5(text.encode()).hexdigest()
    return "%s-%s-%s-%s-%s" % (h[:8], h[8:12], h[12:16], h[16:20], h[20:])


def album_url(p):
    return "https://www.last.fm/music/%s/%s" % (urllib.parse.quote_plus(artist(p)), urllib.parse.quote_plus(album(p)))


def art_id(p):
    return hashlib.md5(("art:" + p.id).encode()).hexdigest()


def images(p):
    return "".join('<image size="%s">%s</image>' % (size, "%s%s/%s.jpg" % (ART, path, art_id(p)) if p else "")
                   for size, path, _ in SIZES)


def top_albums():
    return sorted(photolib.all_photos(), key=lambda p: (-(10 + p.number % 90), p.id))


def page_of(request, items, element):
    limit = _int(request.arg("limit"), 50)
    limit = 50 if limit <= 0 else min(limit, 1000)
    page = max(1, _int(request.arg("page"), 1))
    pages = max(1, int(math.ceil(len(items) / float(limit))))
    return (items[(page - 1) * limit:page * limit], (page - 1) * limit,
            '<%s user="%s" page="%d" perPage="%d" totalPages="%d" total="%d">'
            % (element, USER, page, limit, pages, len(items)))


def _int(value, default):
    try:
        return int(value)
    except (TypeError, ValueError):
        return default


# ---------------------------------------------------------------- methods
def get_token(request):
    token = secrets.token_hex(16)
    with _lock:
        data = _load()
        data["tokens"][token] = {"authorised": False, "time": time.time()}
        _save(data)
    return "<token>%s</token>" % token


def get_session(request):
    with _lock:
        data = _load()
        entry = data["tokens"].get(request.arg("token") or "")
        if entry is None or time.time() - entry["time"] > 3600:
            raise Fail(15, "Invalid token - This token has expired")
        if not entry["authorised"]:
            raise Fail(14, "Unauthorized Token - This token has not been authorized")
        del data["tokens"][request.arg("token")]
        key = secrets.token_hex(16)
        data["sessions"][key] = USER
        _save(data)
    return "<session><name>%s</name><key>%s</key><subscriber>0</subscriber></session>" % (USER, key)


def user_arg(request):
    if (request.arg("user") or "").lower() != USER:
        raise Fail(6, "User not found")


def get_top_albums(request):
    user_arg(request)
    items, start, head = page_of(request, top_albums(), "topalbums")
    return head + "".join(
        '<album rank="%d"><name>%s</name><playcount>%d</playcount><mbid>%s</mbid><url>%s</url><artist><name>%s</name>'
        '<mbid></mbid><url>%s</url></artist>%s</album>' % (
            start + i + 1, escape(album(p)), 10 + p.number % 90, mbid(p.id), escape(album_url(p)), escape(artist(p)),
            escape("https://www.last.fm/music/" + urllib.parse.quote_plus(artist(p))), images(p))
        for i, p in enumerate(items)) + "</topalbums>"


def get_recent_tracks(request):
    user_arg(request)
    photos = photolib.all_photos()
    now = int(time.time()) // 600 * 600
    scrobbles = [(i, photos[7 * i % len(photos)]) for i in range(SCROBBLES if photos else 0)]
    items, start, head = page_of(request, scrobbles, "recenttracks")
    tracks = []
    for i, p in items:
        name = "%s (part %d)" % (album(p), i % 3 + 1)
        url = "%s/_/%s" % (album_url(p).rsplit("/", 1)[0], urllib.parse.quote_plus(name))
        tracks.append('<track><artist><name>%s</name><mbid></mbid><url>%s</url></artist><loved>0</loved><name>%s</name>'
                      '<streamable>0</streamable><mbid></mbid><album mbid="%s">%s</album><url>%s</url>%s'
                      '<date uts="%d">%s</date></track>' % (
                          escape(artist(p)), escape("https://www.last.fm/music/" + urllib.parse.quote_plus(artist(p))),
                          escape(name), mbid(p.id), escape(album(p)), escape(url), images(None if i % 6 == 5 else p),
                          now - 600 * i, time.strftime("%d %b %Y, %H:%M", time.gmtime(now - 600 * i))))
    return head + "".join(tracks) + "</recenttracks>"


METHODS = {"auth.gettoken": get_token, "auth.getsession": get_session,
           "user.gettopalbums": get_top_albums, "user.getrecenttracks": get_recent_tracks}


def api(request):
    pairs = request.query_list + request.form_list()
    try:
        if request.arg("api_key") != API_KEY:
            raise Fail(10, "Invalid API key - You must be granted a valid key by last.fm")
        method = METHODS.get((request.arg("method") or "").lower())
        if method is None:
            raise Fail(3, "Invalid Method - No method with that name in this package")
        if method is get_session or request.arg("sk") is not None:
            if request.arg("api_sig") != signature(pairs):
                raise Fail(13, "Invalid method signature supplied")
        if request.arg("sk") is not None and _load()["sessions"].get(request.arg("sk")) is None:
            raise Fail(9, "Invalid session key - Please re-authenticate")
        return core.xml('<?xml version="1.0" encoding="utf-8"?>\n<lfm status="ok">%s</lfm>' % method(request))
    except Fail as e:
        return core.xml('<?xml version="1.0" encoding="utf-8"?>\n<lfm status="failed"><error code="%d">%s</error></lfm>'
                        % (e.code, escape(e.msg)), 403 if e.code in (4, 9, 13, 14, 15) else 400)


def auth_page(request):
    token = request.arg("token") or ""
    with _lock:
        data = _load()
        entry = data["tokens"].get(token)
        if request.arg("api_key") != API_KEY or entry is None:
            return core.html("<html><body><h1>Last.fm</h1><p>Invalid API key or token.</p></body></html>", 400)
        if request.arg("allow") == "yes":
            entry["authorised"] = True
            _save(data)
            cb = request.arg("cb")
            link = "<p><a href=%s>Continue</a></p>" % quoteattr(cb + ("&" if "?" in cb else "?") + "token=" + token) if cb else ""
            return core.html("<html><body><h1>Last.fm</h1><p>Application authenticated for <b>%s</b>. You can now "
                             "return to the program.</p>%s</body></html>" % (USER, link))
    return core.html("<html><body><h1>Last.fm</h1><p>Signed in as <b>%s</b>. Allow Background Switcher to read your "
                     "listening history?</p><p><a id=\"allow\" href=%s>Yes, allow access</a></p></body></html>"
                     % (USER, quoteattr(request.url + "&allow=yes")))


def handle(request):
    if request.host == "ws.audioscrobbler.com":
        return api(request) if request.path.startswith("/2.0") else None
    if request.host == "lastfm.freetls.fastly.net":
        parts = request.path.split("/")
        size = next((s for s in SIZES if len(parts) == 5 and parts[3] == s[1]), None)
        p = size and next((p for p in photolib.all_photos() if art_id(p) == parts[4].split(".")[0]), None)
        if not p:
            return core.text(404, "webstandin: no such album art")
        return photolib.response(p, size[2], size[2], True) if size[2] else photolib.response(p)
    if request.path.startswith("/api/auth"):
        return auth_page(request)
    return core.html("<html><head><title>Last.fm</title></head><body><h1>Last.fm</h1><p>%s</p></body></html>"
                     % escape(request.url))
