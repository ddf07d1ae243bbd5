"""Unsplash (Unsplash.cs, UnsplashDialog, UnsplashSwitcher), computed from the photo library:
  unsplash.com/oauth/authorize              the sign-in page showing the code (signin.py)
  unsplash.com/oauth/token                  POST grant_type=authorization_code: tokens, username
  unsplash.com/oauth/authorize/code         POST grant_type=refresh_token (URLsAndKeys'
                                            UnsplashOAuthRefreshUrl; /oauth/token takes it too)
  unsplash.com/photos/ID                    a picture's page (links.html)
  api.unsplash.com (Bearer; 401 {"errors"} without a good token), per_page (<= 30) and page:
    me; photos?order_by=latest|oldest|popular; search/photos?query=&color= ({"results"});
    users/U/photos, users/U/likes, users/U/collections; collections; collections/ID/photos;
    photos/ID/download (the download ping)
  images.unsplash.com/photos/FILE?w=        the pictures (photolib)
Users are the words of the file names: users/night/photos are the pictures with "night" in their
name, the user's likes every other picture (by name) without it, and the collections are the words
that two or more pictures share ("Night"), owned by the user of that word; a user's collections are
those holding one of the user's pictures. A picture has a colour when its name has the colour's word
(black_and_white: black or white). Popular is by likes, a number made from the file name."""
import re
import zlib

import core
import photolib
import signin
from core import escape, quoteattr

HOSTS = ["unsplash.com", "api.unsplash.com", "images.unsplash.com"]
IMAGES = "https://images.unsplash.com"


def add_arguments(parser):
    signin.add_arguments(parser)


def _errors(status, message):
    return core.json_reply({"errors": [message]}, status)


def _user(name):
    return {"id": "%08x" % zlib.crc32(name.encode()), "username": name, "name": name.capitalize()}


def _photo(p, owner=None):
    created = p.date.strftime("%Y-%m-%dT%H:%M:%SZ")
    api = "https://api.unsplash.com/photos/" + p.id
    return {"id": p.id, "created_at": created, "updated_at": created, "width": p.width, "height": p.height,
            "description": p.title, "alt_description": p.title.lower(), "likes": _likes(p),
            "urls": {"raw": photolib.url(IMAGES, p), "full": photolib.url(IMAGES, p),
                     "regular": photolib.url(IMAGES, p, 1080), "small": photolib.url(IMAGES, p, 400),
                     "thumb": photolib.url(IMAGES, p, 200)},
            "links": {"self": api, "html": "https://unsplash.com/photos/" + p.id, "download": photolib.url(IMAGES, p),
                      "download_location": api + "/download"},
            "user": _user(owner or p.words[0])}


def _likes(p):
    return p.number % 1000


def _collections():
    counts = {}
    for p in photolib.all_photos():
        for w in set(p.words):
            counts[w] = counts.get(w, 0) + 1
    return [{"id": str(zlib.crc32(w.encode()) % 10 ** 7), "title": w.capitalize(), "total_photos": n,
             "description": "Pictures with %s in their name" % w, "user": _user(w)}
            for w, n in sorted(counts.items()) if n > 1]


def _collection(collection_id):
    for c in _collections():
        if c["id"] == collection_id:
            return c
    return None


def _page(request, items):
    arg = lambda name, default: int(request.arg(name)) if (request.arg(name) or "").isdigit() else default
    return photolib.page(items, arg("page", 1), min(30, arg("per_page", 10)))[0]


def _ordered(request, photos):
    order = request.arg("order_by") or "latest"
    if order == "popular":
        return sorted(photos, key=lambda p: (-_likes(p), p.file))
    return sorted(photos, key=lambda p: (p.date, p.file), reverse=order != "oldest")


def _photos(request, photos, owner=None, wrap=False):
    results = [_photo(p, owner) for p in _page(request, _ordered(request, photos))]
    if wrap:
        return core.json_reply({"total": len(photos), "total_pages": (len(photos) + 29) // 30, "results": results})
    return core.json_reply(results)


def _coloured(p, colour):
    return not colour or any(w in p.words for w in colour.split("_") if w != "and")


def api(request, user):
    path = request.path.strip("/")
    parts = path.split("/")
    everyone = photolib.all_photos()
    if path == "me":
        return core.json_reply(_user(user))
    if path == "photos":
        return _photos(request, everyone)
    if path == "search/photos":
        if not request.arg("query"):
            return _errors(400, "query is missing")
        colour = request.arg("color")
        return _photos(request, [p for p in photolib.search(request.arg("query")) if _coloured(p, colour)], wrap=True)
    if len(parts) == 3 and parts[0] == "photos" and parts[2] == "download":
        p = photolib.get(parts[1])
        return core.json_reply({"url": photolib.url(IMAGES, p)}) if p else _errors(404, "Couldn't find Photo")
    if path == "collections":
        return core.json_reply(_page(request, _collections()))
    if len(parts) == 3 and parts[0] == "collections" and parts[2] == "photos":
        c = _collection(parts[1])
        if c is None:
            return _errors(404, "Couldn't find Collection")
        return _photos(request, [p for p in everyone if c["title"].lower() in p.words], owner=c["user"]["username"])
    if len(parts) == 3 and parts[0] == "users":
        name = parts[1].lower()
        own = [p for p in everyone if name in p.words]
        if not own:
            return _errors(404, "Couldn't find User")
        if parts[2] == "photos":
            return _photos(request, own, owner=name)
        if parts[2] == "likes":
            return _photos(request, [p for p in everyone if name not in p.words][::2])
        if parts[2] == "collections":
            return core.json_reply(_page(request, [c for c in _collections()
                                                   if any(c["title"].lower() in p.words for p in own)]))
    return None


def handle(request):
    if request.host == "images.unsplash.com":
        return photolib.serve(request)
    if request.host == "unsplash.com":
        if request.path == "/oauth/authorize":
            return signin.authorise_page(request, "unsplash", "Unsplash")
        if request.path in ("/oauth/token", "/oauth/authorize/code"):
            status, reply = signin.token(request, "unsplash")
            if status == 200:
                reply.update(username=reply.pop("user"), scope="public read_user", created_at=0)
            return core.json_reply(reply, status)
        m = re.match(r"/photos/([^/]+)$", request.path)
        p = photolib.get(m.group(1)) if m else None
        if p:
            return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s></body></html>"
                             % (escape(p.title), escape(p.title), quoteattr(photolib.url(IMAGES, p, 1080))))
        return None
    user = signin.user(request, "unsplash")
    if user is None:
        return _errors(401, "OAuth error: The access token is invalid")
    return api(request, user)
