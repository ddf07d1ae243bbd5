"""SmugMug (SmugMug.cs, SmugMugSwitcher.cs, SmugMugFolders, AuthorisationDialog): the API v2 at
https://api.smugmug.com/api/v2 (JSON, {"Code": 200, "Message": "Ok", "Response": ...}), its OAuth
1.0a sign-in at /services/oauth/1.0a/{getRequestToken, authorize (a page showing the verifier),
getAccessToken}, gallery pages at https://webstandin.smugmug.com/ and the pictures at
https://photos.smugmug.com/. Every API call must be signed with an access token (HMAC-SHA1 checked
with URLsAndKeys.SmugMugSecret and the token secret), else 401.

The account "webstandin" and its folder tree, computed from the photo library: every word of the
file names is an album ("Forest") holding the pictures whose names have it, in a folder named after
the word's first letter ("F"); the root holds the folders and an album "All pictures".
Endpoints: !authuser, user/{nick}, user/{nick}!albums, node/{id}, node/{id}!children, !parents (the
node itself first, then its parent, up to the root), album/{key}, album/{key}!images (with
_expand=ImageSizes the "Expansions" give each image's sizes). Lists come in pages of `count` items
(default 10, at most --smugmug-page-size, default 10, so that the small library still pages);
Pages.NextPage keeps the query but _expand, as SmugMug's does. Sizes: Th 150, S 400x300, M 600x450,
L 800x600, XL 1024x768, X2 1280x960, X3 1600x1200, O the original."""
import hashlib
import re
import urllib.parse

import core
import oauth1
import photolib
from core import escape

HOSTS = ["api.smugmug.com", "*.smugmug.com"]
OAUTH = oauth1.Service("smugmug", core.resx("SmugMugAPIKey", ""), core.resx("SmugMugSecret", ""))
NICK, NAME = "webstandin", "Web Stand-in"
NAMES = {"Th": "Thumb", "S": "Small", "M": "Medium", "L": "Large", "XL": "XLarge", "X2": "X2Large", "X3": "X3Large"}
SIZES = [("Th", 150, 150), ("S", 400, 300), ("M", 600, 450), ("L", 800, 600), ("XL", 1024, 768),
         ("X2", 1280, 960), ("X3", 1600, 1200)]


def add_arguments(parser):
    parser.add_argument("--smugmug-page-size", type=int, default=10, help="most items per SmugMug page (default 10)")


def _key(text, length=7):
    n, out = int(hashlib.md5(text.encode()).hexdigest(), 16), ""
    for _ in range(length):
        n, r = divmod(n, 62)
        out += "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ"[r]
    return out


# ---------------------------------------------------------------- the folder tree
def tree():
    """{node id: node dict}; the root's id is under "root"."""
    photos = photolib.all_photos()
    root = {"id": _key("node:/"), "Name": "", "Type": "Folder", "parent": None, "children": []}
    nodes = {root["id"]: root, "root": root}

    def add(parent, name, kind, pictures=None):
        node = {"id": _key("node:%s/%s" % (parent["Name"], name)), "Name": name, "Type": kind,
                "parent": parent["id"], "children": []}
        if kind == "Album":
            node["AlbumKey"], node["pictures"] = _key("album:" + name, 6), pictures
        nodes[node["id"]] = node
        parent["children"].append(node["id"])
        return node

    words = sorted(set(w for p in photos for w in p.words))
    for letter in sorted(set(w[0].upper() for w in words)):
        folder = add(root, letter, "Folder")
        for w in words:
            if w[0].upper() == letter:
                add(folder, w.capitalize(), "Album", [p for p in photos if w in p.words])
    add(root, "All pictures", "Album", photos)
    return nodes


def albums(nodes):
    return [n for k, n in sorted(nodes.items()) if k != "root" and n["Type"] == "Album"]


def image_key(p):
    return _key("image:" + p.id)


# ---------------------------------------------------------------- JSON
def node_json(n):
    uris = {"ChildNodes": "/api/v2/node/%s!children" % n["id"], "ParentNodes": "/api/v2/node/%s!parents" % n["id"]}
    if n["Type"] == "Album":
        uris["Album"] = "/api/v2/album/" + n["AlbumKey"]
    return {"Name": n["Name"], "Type": n["Type"], "NodeID": n["id"], "HasChildren": bool(n["children"]),
            "Uri": "/api/v2/node/" + n["id"], "Uris": uris}


def album_json(n):
    return {"AlbumKey": n["AlbumKey"], "Title": n["Name"], "NodeID": n["id"], "ImageCount": len(n["pictures"]),
            "Uri": "/api/v2/album/" + n["AlbumKey"], "WebUri": web_uri(n)}


def web_uri(n, p=None):
    return "https://%s.smugmug.com/%s/n-%s%s" % (NICK, urllib.parse.quote(n["Name"].replace(" ", "-")), n["id"],
                                                 "/i-" + image_key(p) if p else "")


def image_url(p, size):
    return "https://photos.smugmug.com/photos/i-%s/0/%s/i-%s-%s.%s" % (
        image_key(p), size, image_key(p), size, "png" if p.type == "image/png" else "jpg")


def image_sizes(p):
    offered = [(s, p.fit(w, h)) for s, w, h in SIZES if s == "Th" or (w <= p.width and h <= p.height)]
    sizes = {NAMES[s] + "ImageUrl": image_url(p, s) for s, _ in offered}
    sizes.update({"OriginalImageUrl": image_url(p, "O"), "LargestImageUrl": image_url(p, "O"),
                  "Uri": "/api/v2/image/%s-0!sizes" % image_key(p)})
    return sizes


def image_json(n, p):
    return {"ImageKey": image_key(p), "Caption": p.title, "FileName": p.file, "IsVideo": False,
            "OriginalWidth": p.width, "OriginalHeight": p.height, "ThumbnailUrl": image_url(p, "Th"),
            "WebUri": web_uri(n, p), "Uri": "/api/v2/album/%s/image/%s-0" % (n["AlbumKey"], image_key(p)),
            "Uris": {"ImageSizes": "/api/v2/image/%s-0!sizes" % image_key(p)}}


def paged(request, items):
    """(one page of items, the Pages object) for the request's start and count."""
    start = max(1, _int(request.arg("start"), 1))
    count = max(1, min(_int(request.arg("count"), 10), core.CONFIG["args"].smugmug_page_size))
    pages = {"Total": len(items), "Start": start, "Count": len(items[start - 1:start - 1 + count]),
             "RequestedCount": _int(request.arg("count"), 10)}
    if start - 1 + count < len(items):
        query = [(k, v) for k, v in request.query_list if k not in ("start", "count", "_expand")]
        pages["NextPage"] = request.raw_path + "?" + urllib.parse.urlencode(
            query + [("start", start + count), ("count", count)], safe=",!")
    return items[start - 1:start - 1 + count], pages


def _int(value, default):
    try:
        return int(value)
    except (TypeError, ValueError):
        return default


def reply(request, locator, value, pages=None, expansions=None, code=200, message="Ok"):
    body = {"Code": code, "Message": message}
    if code == 200:
        body["Response"] = {"Uri": request.raw_path, "Locator": locator, locator: value}
        if pages:
            body["Response"]["Pages"] = pages
        if expansions is not None:
            body["Expansions"] = expansions
    return core.json_reply(body, code)


# ---------------------------------------------------------------- API
def api(request):
    params, error = OAUTH.check(request)
    if error:
        return core.json_reply({"Code": 401, "Message": "Unauthorized: " + error}, 401)
    path, nodes = request.path, tree()
    m = re.match(r"^/api/v2(?:!authuser|/user/([^/!]+))(!albums)?$", path)
    if m:
        if m.group(1) and m.group(1).lower() != NICK:
            return reply(request, "User", None, code=404, message="Not Found")
        if m.group(2):
            items, pages = paged(request, albums(nodes))
            return reply(request, "Album", [album_json(n) for n in items], pages)
        return reply(request, "User", {"Name": NAME, "NickName": NICK, "Uri": "/api/v2/user/" + NICK,
                                       "Uris": {"Node": "/api/v2/node/" + nodes["root"]["id"]}})
    m = re.match(r"^/api/v2/node/([^/!]+)(!children|!parents)?$", path)
    if m:
        node = nodes.get(m.group(1))
        if node is None or m.group(1) == "root":
            return reply(request, "Node", None, code=404, message="Not Found")
        if m.group(2) == "!children":
            items, pages = paged(request, [nodes[c] for c in node["children"]])
            return reply(request, "Node", [node_json(n) for n in items], pages)
        if m.group(2) == "!parents":
            chain = [node]
            while chain[-1]["parent"]:
                chain.append(nodes[chain[-1]["parent"]])
            items, pages = paged(request, chain)
            return reply(request, "Node", [node_json(n) for n in items], pages)
        return reply(request, "Node", node_json(node))
    m = re.match(r"^/api/v2/album/([^/!]+)(!images)?$", path)
    if m:
        album = next((n for n in albums(nodes) if n["AlbumKey"] == m.group(1)), None)
        if album is None:
            return reply(request, "Album", None, code=404, message="Not Found")
        if not m.group(2):
            return reply(request, "Album", album_json(album))
        items, pages = paged(request, album["pictures"])
        expand = "ImageSizes" in (request.arg("_expand") or "").split(",")
        expansions = {"/api/v2/image/%s-0!sizes" % image_key(p): {"Uri": "/api/v2/image/%s-0!sizes" % image_key(p),
                                                                   "ImageSizes": image_sizes(p)} for p in items}
        return reply(request, "AlbumImage", [image_json(album, p) for p in items], pages, expansions if expand else None)
    return reply(request, "Response", None, code=404, message="Not Found")


def picture(request):
    if oauth1.header_params(request):
        params, error = OAUTH.check(request)
        if error:
            return core.text(401, "webstandin: " + error)
    m = re.match(r"^/photos/i-(\w+)/0/(\w+)/", request.path)
    p = m and next((p for p in photolib.all_photos() if image_key(p) == m.group(1)), None)
    size = m and next((s for s in SIZES if s[0] == m.group(2)), None)
    if not p or not (size or m.group(2) == "O"):
        return core.text(404, "webstandin: no such SmugMug picture")
    return photolib.response(p, size[1], size[2]) if size else photolib.response(p)


def handle(request):
    if request.host == "photos.smugmug.com":
        return picture(request)
    if request.host == "api.smugmug.com":
        if request.path.startswith("/api/v2"):
            return api(request)
        if request.path == "/services/oauth/1.0a/getRequestToken":
            return OAUTH.request_token(request)
        if request.path == "/services/oauth/1.0a/authorize":
            return OAUTH.authorise_page(request, NICK, "SmugMug")
        if request.path == "/services/oauth/1.0a/getAccessToken":
            fields, error = OAUTH.access_token(request, NICK)
            return error or core.Response(200, urllib.parse.urlencode(fields), "application/x-www-form-urlencoded")
        return None
    return core.html("<html><head><title>%s</title></head><body><h1>%s on SmugMug</h1><p>%s</p></body></html>"
                     % (escape(NAME), escape(NAME), escape(request.url)))
