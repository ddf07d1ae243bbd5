"""Wallhaven (Wallhaven.cs, WallhavenSwitcher), computed from the photo library:
  wallhaven.cc/api/v1/search? with
    q=words                    the pictures whose file names have the words
    categories=GAP, purity=SKN three 0/1 flags each (general, anime, people; sfw, sketchy, nsfw;
                               default 111 and 100); a picture's category is ["general", "anime",
                               "people"][number % 3], its purity ["sfw", "sketchy", "nsfw"][number // 3 % 3]
    apikey                     needed for nsfw (401 without it); any key that is there is good
    sorting=date_added|relevance|random|views|favorites|toplist|hot, order=desc|asc, seed (random)
    page                       24 a page; past the last, "data" is empty
  {"data": [{id, url, path, thumbs{large,original,small}, category, purity, dimension_x/y, ...}],
   "meta": {current_page, last_page, per_page, total, query, seed}}
  w.wallhaven.cc/full/AB/wallhaven-ID.EXT the pictures; th.wallhaven.cc/lg|orig|small/AB/ID.jpg
  their thumbnails (300x200 cut, 300x200 fitted, 150x100 cut); wallhaven.cc/w/ID a picture's page.
"number" is photolib's; a picture's id is its number in hex, 6 digits. STATE/page_size cuts the
pages (see photolib.page_size)."""
import random
import re
import string

import core
import photolib
from core import escape, quoteattr

HOSTS = ["wallhaven.cc", "w.wallhaven.cc", "th.wallhaven.cc"]
CATEGORIES = ["general", "anime", "people"]
PURITIES = ["sfw", "sketchy", "nsfw"]
THUMBS = {"lg": (300, 200, True), "orig": (300, 200, False), "small": (150, 100, True)}
SORTS = {"views": lambda p: p.number % 5000, "favorites": lambda p: p.number % 300,
         "toplist": lambda p: p.number % 300, "hot": lambda p: p.number % 5000 // 10 + p.number % 300}


def _id(p):
    return ("%08x" % p.number)[:6]


def category(p):
    return CATEGORIES[p.number % 3]


def purity(p):
    return PURITIES[p.number // 3 % 3]


def _wallpaper(p):
    thumb = lambda kind: "https://th.wallhaven.cc/%s/%s/%s.jpg" % (kind, _id(p)[:2], _id(p))
    return {"id": _id(p), "url": "https://wallhaven.cc/w/" + _id(p), "short_url": "https://whvn.cc/" + _id(p),
            "views": SORTS["views"](p), "favorites": SORTS["favorites"](p), "source": "", "purity": purity(p),
            "category": category(p), "dimension_x": p.width, "dimension_y": p.height,
            "resolution": "%dx%d" % (p.width, p.height), "ratio": "%.2f" % (p.width / p.height),
            "file_size": p.bytes, "file_type": p.type, "created_at": p.date.strftime("%Y-%m-%d %H:%M:%S"),
            "colors": [], "path": "https://w.wallhaven.cc/full/%s/wallhaven-%s%s" % (_id(p)[:2], _id(p), p.file[len(p.id):]),
            "thumbs": {"large": thumb("lg"), "original": thumb("orig"), "small": thumb("small")}}


def _flags(value, default):
    return value if value and len(value) == 3 and set(value) <= {"0", "1"} else default


def search(request):
    categories, purities = _flags(request.arg("categories"), "111"), _flags(request.arg("purity"), "100")
    if purities[2] == "1" and not request.arg("apikey"):
        return core.json_reply({"error": "Unauthorized"}, 401)
    photos = [p for p in photolib.search(request.arg("q"))
              if categories[CATEGORIES.index(category(p))] == "1" and purities[PURITIES.index(purity(p))] == "1"]
    sorting, seed = request.arg("sorting") or "date_added", None
    photos.sort(key=lambda p: (p.mtime, p.file))
    if sorting == "random":
        seed = request.arg("seed") or "".join(random.choice(string.ascii_letters + string.digits) for _ in range(6))
        random.Random(seed).shuffle(photos)
    elif sorting in SORTS:
        photos.sort(key=SORTS[sorting])
    if (request.arg("order") or "desc") == "desc":
        photos.reverse()
    size = photolib.page_size(None, 24, 24)
    page = int(request.arg("page")) if (request.arg("page") or "").isdigit() else 1
    pages = max(1, (len(photos) + size - 1) // size)
    shown = photolib.page(photos, page, size)[0] if page <= pages else []
    return core.json_reply({"data": [_wallpaper(p) for p in shown],
                            "meta": {"current_page": page, "last_page": pages, "per_page": size, "total": len(photos),
                                     "query": request.arg("q"), "seed": seed}})


def _photo(photo_id):
    return next((p for p in photolib.all_photos() if _id(p) == photo_id), None)


def handle(request):
    if request.host == "w.wallhaven.cc":
        m = re.match(r"/full/[0-9a-f]{2}/wallhaven-([0-9a-f]{6})\.\w+$", request.path)
        p = _photo(m.group(1)) if m else None
        return photolib.response(p) if p else None
    if request.host == "th.wallhaven.cc":
        m = re.match(r"/(lg|orig|small)/[0-9a-f]{2}/([0-9a-f]{6})\.jpg$", request.path)
        p = _photo(m.group(2)) if m else None
        return photolib.response(p, *THUMBS[m.group(1)]) if p else None
    if request.path == "/api/v1/search":
        return search(request)
    m = re.match(r"/w/([0-9a-f]{6})$", request.path)
    p = _photo(m.group(1)) if m else None
    if p:
        return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s></body></html>"
                         % (escape(p.title), escape(p.title), quoteattr(_wallpaper(p)["path"])))
    return None
