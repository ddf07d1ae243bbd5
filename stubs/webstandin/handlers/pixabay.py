"""Pixabay (pixabay.cs, PixabaySwitcher), computed from the photo library:
  pixabay.com/api/?key=K (a text error without a key) with
    search_term=words (or q)   the pictures whose file names have the words (none: every picture)
    editors_choice=true        only the editors' choice: the pictures with an odd number
    safesearch=true            without the pictures not safe for all ages: number // 7 % 4 == 0
    image_type=all|photo       every picture is a photo (illustration, vector: none)
    per_page (3..200, default 20), page (past the last: a text error)
    response_group=high_resolution   id_hash, fullHDURL and imageURL instead of id and pageURL
  {"total", "totalHits", "hits"}, the sizes as Pixabay's (preview 150, webformat 640, large 1280,
  fullHD 1920); pictures at cdn.pixabay.com/photo/FILE?w=&h=; pages at pixabay.com/en/ID.
"number" is photolib's; STATE/page_size cuts the pages (see photolib.page_size)."""
import re

import core
import photolib
from core import escape, quoteattr

HOSTS = ["pixabay.com", "cdn.pixabay.com"]
CDN = "https://cdn.pixabay.com"


def editors_choice(p):
    return p.number % 2 == 1


def safe(p):
    return p.number // 7 % 4 != 0


def _size(p, url_size):
    return dict(zip(("width", "height"), p.fit(url_size, url_size)))


def _hit(p, high_resolution):
    url = lambda size: photolib.url(CDN, p, size, size, prefix="/photo/")
    hit = {"type": "photo", "tags": ", ".join(p.words), "user": "webstandin", "user_id": 1,
           "imageWidth": p.width, "imageHeight": p.height, "imageSize": p.bytes,
           "previewURL": url(150), "previewWidth": _size(p, 150)["width"], "previewHeight": _size(p, 150)["height"],
           "webformatURL": url(640), "webformatWidth": _size(p, 640)["width"], "webformatHeight": _size(p, 640)["height"],
           "largeImageURL": url(1280)}
    if high_resolution:
        hit.update(id_hash="%08x" % p.number, fullHDURL=url(1920), imageURL=photolib.url(CDN, p, prefix="/photo/"))
    else:
        hit.update(id=p.number, pageURL="https://pixabay.com/en/%08x" % p.number)
    return hit


def api(request):
    if not request.arg("key"):
        return core.text(400, "[ERROR 400] \"key\" is a required parameter.")
    photos = photolib.search(request.arg("search_term") or request.arg("q"))
    if request.arg("editors_choice") == "true":
        photos = [p for p in photos if editors_choice(p)]
    if request.arg("safesearch") == "true":
        photos = [p for p in photos if safe(p)]
    if request.arg("image_type", "all") not in ("all", "photo"):
        photos = []
    asked = request.arg("per_page") or "20"
    if not asked.isdigit() or not 3 <= int(asked) <= 200:
        return core.text(400, "[ERROR 400] \"per_page\" is out of valid range.")
    size = photolib.page_size(asked, 20, 200)
    page = int(request.arg("page")) if (request.arg("page") or "").isdigit() else 1
    shown, pages = photolib.page(photos, page, size)
    if page < 1 or page > pages:
        return core.text(400, "[ERROR 400] \"page\" is out of valid range.")
    high_resolution = request.arg("response_group") == "high_resolution"
    return core.json_reply({"total": len(photos), "totalHits": len(photos), "hits": [_hit(p, high_resolution) for p in shown]})


def handle(request):
    if request.host == "cdn.pixabay.com":
        return photolib.serve(request, prefix="/photo/")
    if request.path.startswith("/api/"):
        return api(request)
    m = re.match(r"/en/([0-9a-f]{8})/?$", request.path)
    p = [p for p in photolib.all_photos() if m and "%08x" % p.number == m.group(1)]
    if p:
        return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s></body></html>"
                         % (escape(p[0].title), escape(p[0].title), quoteattr(photolib.url(CDN, p[0], 1280, 1280, prefix="/photo/"))))
    return None
