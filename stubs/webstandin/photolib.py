"""The photo library that every handler serves: the pictures of one folder (photos/ beside this
file, or --photos), found by the words of their file names, with their real sizes read from the
files, resized on request with imagemagick's convert (cached under the state folder)."""
import hashlib
import os
import re
import struct
import subprocess
import threading
import urllib.parse
from datetime import datetime, timezone

import core

TYPES = {".jpg": "image/jpeg", ".jpeg": "image/jpeg", ".png": "image/png", ".gif": "image/gif"}
_lock = threading.Lock()
_cache = {}     # path -> (mtime, Photo)


class Photo:
    def __init__(self, path):
        self.path = path
        self.file = os.path.basename(path)
        self.id, ext = os.path.splitext(self.file)
        self.words = [w for w in re.split(r"[^a-z0-9]+", self.id.lower()) if w]
        self.title = " ".join(w.capitalize() for w in self.words)
        self.type = TYPES[ext.lower()]
        self.bytes = os.path.getsize(path)
        self.mtime = os.path.getmtime(path)
        self.date = datetime.fromtimestamp(int(self.mtime), timezone.utc)
        self.width, self.height = image_size(path)
        # A stable number per picture, for services whose ids are numeric.
        self.number = int(hashlib.md5(self.id.encode()).hexdigest()[:8], 16)

    def fit(self, width=None, height=None, crop=False):
        """The size of this picture made to fit width x height (either may be None), as served by
        image_bytes: never enlarged; with crop, exactly width x height (cut from the middle)."""
        if crop and width and height:
            return min(width, self.width), min(height, self.height)
        scales = [1.0]
        if width:
            scales.append(width / self.width)
        if height:
            scales.append(height / self.height)
        s = min(scales)
        return max(1, int(self.width * s + 0.5)), max(1, int(self.height * s + 0.5))

    def matches(self, query):
        """True when every word of the query starts a word of the file name (an empty query
        matches everything)."""
        words = [w for w in re.split(r"[^a-z0-9]+", (query or "").lower()) if w]
        return all(any(n.startswith(w) for n in self.words) for w in words)


def image_size(path):
    """(width, height) read from a JPEG, PNG or GIF header."""
    with open(path, "rb") as f:
        head = f.read(26)
        if head[:8] == b"\x89PNG\r\n\x1a\n":
            return struct.unpack(">II", head[16:24])
        if head[:6] in (b"GIF87a", b"GIF89a"):
            return struct.unpack("<HH", head[6:10])
        if head[:2] != b"\xff\xd8":
            raise ValueError("not a JPEG, PNG or GIF: " + path)
        f.seek(2)
        while True:
            marker = f.read(2)
            if len(marker) < 2 or marker[0] != 0xFF:
                raise ValueError("no JPEG frame header: " + path)
            if marker[1] in (0xD8, 0x01) or 0xD0 <= marker[1] <= 0xD7:
                continue
            length = struct.unpack(">H", f.read(2))[0]
            if marker[1] in (0xC0, 0xC1, 0xC2, 0xC3, 0xC5, 0xC6, 0xC7, 0xC9, 0xCA, 0xCB, 0xCD, 0xCE, 0xCF):
                height, width = struct.unpack(">xHH", f.read(5))
                return width, height
            f.seek(length - 2, 1)


def all_photos():
    """Every picture of the folder, sorted by file name (re-read when a file changes)."""
    folder = core.CONFIG["photos"]
    photos = []
    with _lock:
        for name in sorted(os.listdir(folder)):
            path = os.path.join(folder, name)
            if os.path.splitext(name)[1].lower() not in TYPES or not os.path.isfile(path):
                continue
            mtime = os.path.getmtime(path)
            cached = _cache.get(path)
            if cached is None or cached[0] != mtime:
                cached = _cache[path] = (mtime, Photo(path))
            photos.append(cached[1])
    return photos


def search(query=None):
    return [p for p in all_photos() if p.matches(query)]


def get(photo_id):
    """The picture whose id (file name without extension) or file name is photo_id, or None."""
    for p in all_photos():
        if photo_id in (p.id, p.file, str(p.number)):
            return p
    return None


def page(items, page_number, per_page):
    """One page (1-based) of a list and the number of pages."""
    per_page = max(1, per_page)
    pages = max(1, (len(items) + per_page - 1) // per_page)
    start = (max(1, page_number) - 1) * per_page
    return items[start:start + per_page], pages


def page_size(per_page, default, maximum):
    """A service's page size: the one asked for (default when absent, at most maximum), cut to the
    number in STATE/page_size when that file exists, so that a few pictures fill several pages."""
    size = min(maximum, int(per_page)) if str(per_page or "").isdigit() and int(per_page) > 0 else default
    try:
        with open(os.path.join(core.CONFIG["state"], "page_size")) as f:
            return max(1, min(size, int(f.read().strip())))
    except (OSError, ValueError):
        return size


def image_bytes(photo, width=None, height=None, crop=False):
    """The picture's bytes, resized (fit or crop) when a size smaller than the picture is asked."""
    w, h = photo.fit(width, height, crop)
    if (w, h) == (photo.width, photo.height):
        with open(photo.path, "rb") as f:
            return f.read()
    key = "%s-%d-%dx%d%s%s" % (photo.id, int(photo.mtime), w, h, "c" if crop else "", os.path.splitext(photo.file)[1])
    out = core.state_path("resized", key)
    if not os.path.exists(out):
        geometry = ["-resize", "%dx%d^" % (w, h), "-gravity", "center", "-extent", "%dx%d" % (w, h)] if crop \
            else ["-resize", "%dx%d!" % (w, h)]
        tmp = "%s.%d-%d.tmp%s" % (out, os.getpid(), threading.get_ident(), os.path.splitext(out)[1])
        subprocess.run(["convert", photo.path] + geometry + ["-quality", "85", tmp], check=True)
        os.replace(tmp, out)
    with open(out, "rb") as f:
        return f.read()


def url(base, photo, width=None, height=None, crop=False, prefix="/photos/"):
    """The stand-in URL of a picture on a host (base = "https://host") served by serve()."""
    query = [(k, v) for k, v in (("w", width), ("h", height), ("crop", crop and 1)) if v]
    return base + prefix + urllib.parse.quote(photo.file) + ("?" + urllib.parse.urlencode(query) if query else "")


def serve(request, prefix="/photos/"):
    """Answers a GET of a url() (prefix + file name, optional w, h, crop), or None if the path
    is not under prefix."""
    if not request.path.startswith(prefix):
        return None
    photo = get(request.path[len(prefix):])
    if photo is None:
        return core.text(404, "webstandin: no picture %r in %s" % (request.path[len(prefix):], core.CONFIG["photos"]))
    return response(photo, _int(request.arg("w")), _int(request.arg("h")), request.arg("crop") == "1")


def response(photo, width=None, height=None, crop=False):
    w, h = photo.fit(width, height, crop)
    return core.Response(200, image_bytes(photo, width, height, crop), photo.type,
                         {"Last-Modified": photo.date.strftime("%a, %d %b %Y %H:%M:%S GMT"),
                          "X-Image-Size": "%dx%d" % (w, h)})


def _int(value):
    try:
        return int(value) if value else None
    except ValueError:
        return None
