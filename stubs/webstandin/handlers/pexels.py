"""Pexels (Pexels.cs, PexelsSwitcher, PexelsDialog), computed from the photo library:
  api.pexels.com/v1/ with "Authorization: <key>" (401 without one), per_page (<= 80, default 15)
  and page, next_page/prev_page links while there are more:
    curated                         every picture, newest first
    search?query=words              the pictures whose file names have the words
    collections/featured            the words that two or more file names share ("Night")
    collections/ID?type=photos      a collection's pictures as "media" (type=videos: none)
  images.pexels.com/photos/FILE?w=&h=&crop=1   the pictures, sized as Pexels' src sizes
  www.pexels.com/photo/SLUG-ID/     a picture's page
A picture's id is photolib's number; STATE/page_size cuts the pages (see photolib.page_size)."""
import re
import urllib.parse
import zlib

import core
import photolib
from core import escape, quoteattr

HOSTS = ["api.pexels.com", "images.pexels.com", "www.pexels.com"]
IMAGES = "https://images.pexels.com"
# src name: (width, height, crop), as Pexels sizes them
SIZES = {"large2x": (1880, 1300, False), "large": (940, 650, False), "medium": (None, 350, False),
         "small": (None, 130, False), "portrait": (800, 1200, True), "landscape": (1200, 627, True),
         "tiny": (280, 200, True)}


def _page_url(p):
    return "https://www.pexels.com/photo/%s-%d/" % ("-".join(p.words), p.number)


def _photo(p, media=False):
    src = {"original": photolib.url(IMAGES, p)}
    src.update((name, photolib.url(IMAGES, p, w, h, crop)) for name, (w, h, crop) in SIZES.items())
    photo = {"id": p.number, "width": p.width, "height": p.height, "url": _page_url(p), "alt": p.title,
             "photographer": "Webstandin " + p.words[0].capitalize(), "photographer_id": zlib.crc32(p.words[0].encode()),
             "photographer_url": "https://www.pexels.com/@" + p.words[0], "avg_color": "#808080", "src": src, "liked": False}
    if media:
        photo["type"] = "Photo"
    return photo


def _collections():
    counts = {}
    for p in photolib.all_photos():
        for w in set(p.words):
            counts[w] = counts.get(w, 0) + 1
    return [{"id": "%07x" % zlib.crc32(w.encode()), "title": w.capitalize(), "description": "Pictures with %s in their name" % w,
             "private": False, "media_count": n, "photos_count": n, "videos_count": 0}
            for w, n in sorted(counts.items()) if n > 1]


def _paged(request, key, items, convert, extra=None):
    size = photolib.page_size(request.arg("per_page"), 15, 80)
    page = int(request.arg("page")) if (request.arg("page") or "").isdigit() else 1
    shown, pages = photolib.page(items, page, size)
    reply = dict(extra or {}, page=page, per_page=size, total_results=len(items))
    reply[key] = [convert(i) for i in shown]
    query = [(k, v) for k, v in request.query_list if k not in ("page", "per_page")]
    link = lambda n: "%s%s?%s" % (request.base, request.raw_path, urllib.parse.urlencode([("page", n), ("per_page", size)] + query))
    if page < pages:
        reply["next_page"] = link(page + 1)
    if 1 < page <= pages:
        reply["prev_page"] = link(page - 1)
    return core.json_reply(reply)


def api(request):
    path = request.path[len("/v1/"):].strip("/") if request.path.startswith("/v1/") else None
    everyone = photolib.all_photos()
    if path == "curated":
        return _paged(request, "photos", sorted(everyone, key=lambda p: (-p.mtime, p.file)), _photo)
    if path == "search":
        if not request.arg("query"):
            return core.json_reply({"status": 400, "code": "query is missing"}, 400)
        return _paged(request, "photos", photolib.search(request.arg("query")), _photo)
    if path == "collections/featured":
        return _paged(request, "collections", _collections(), lambda c: c)
    m = re.match(r"collections/([^/]+)$", path or "")
    if m:
        found = [c for c in _collections() if c["id"] == m.group(1)]
        if not found:
            return core.json_reply({"status": 404, "code": "Not Found"}, 404)
        photos = [p for p in everyone if found[0]["title"].lower() in p.words]
        if request.arg("type") not in (None, "", "photos"):
            photos = []
        return _paged(request, "media", photos, lambda p: _photo(p, True), {"id": m.group(1)})
    return None


def handle(request):
    if request.host == "images.pexels.com":
        return photolib.serve(request)
    if request.host == "www.pexels.com":
        m = re.match(r"/photo/[a-z0-9-]*?-?(\d+)/?$", request.path)
        p = photolib.get(m.group(1)) if m else None
        if p:
            return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s></body></html>"
                             % (escape(p.title), escape(p.title), quoteattr(photolib.url(IMAGES, p, 940, 650))))
        return core.html("<html><head><title>Pexels</title></head><body><h1>Pexels (webstandin)</h1></body></html>") \
            if request.path == "/" else None
    if not (request.headers.get("Authorization") or "").strip():
        return core.json_reply({"status": 401, "code": "Unauthorized"}, 401)
    return api(request)
