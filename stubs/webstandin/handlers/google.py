"""Google Photos (Google.cs, GoogleSwitcher.cs, GoogleDialog, AuthorisationDialog): the OAuth 2 sign-in
of signin.py (service "google"): the page https://accounts.google.com/o/oauth2/auth showing the code
to copy (&deny=1 refuses), the token endpoint https://oauth2.googleapis.com/token (authorization_code
and refresh_token grants, client_id and client_secret required), the token check
https://www.googleapis.com/oauth2/v1/tokeninfo?access_token=; the Library API
https://photoslibrary.googleapis.com/v1/ (albums, sharedAlbums, mediaItems:search, mediaItems/{id};
Bearer access token required, 401 once it has expired, see signin.py) and the pictures at
https://lh3.googleusercontent.com/lr/ID=wW-hH (fitted into W x H; =d the original).

The library, computed from the photo library (in file-name order, picture i): taken on today's date
0, 1, 2, 5 or 10 years ago (i mod 5) shifted by (number mod 5) - 2 days; a favourite when its number
is divisible by 3; described (its title) when its number is even; in the content categories whose
words (CATEGORIES) start a word of its name. Albums: each word found in two or more file names;
shared albums: each first word of a file name. mediaItems:search takes albumId or filters
(mediaTypeFilter, dateFilter ranges/dates, contentFilter, featureFilter FAVORITES), newest first;
pages hold at most --google-page-size items (default 5, fewer than pageSize as Google may give),
with a nextPageToken bound to the query."""
import base64
import hashlib
import json
from datetime import date, datetime, timedelta

import core
import photolib
import signin

HOSTS = ["accounts.google.com", "oauth2.googleapis.com", "www.googleapis.com", "photoslibrary.googleapis.com",
         "lh3.googleusercontent.com"]
PATHS = ["/o/oauth2/", "/token", "/oauth2/", "/v1/", "/lr/"]
SCOPE = "https://www.googleapis.com/auth/photoslibrary.readonly email"
CATEGORIES = {
    "LANDSCAPES": "mountain lake desert dune forest field beach ocean wave sunrise sunset cloud hill valley river",
    "CITYSCAPES": "city street skyline building", "LANDMARKS": "tower bridge castle temple",
    "NIGHT": "night star moon", "FLOWERS": "flower rose tulip blossom", "GARDENS": "garden park flower",
    "TRAVEL": "beach desert city island", "HOLIDAYS": "beach winter snow christmas", "ANIMALS": "animal bird cat dog horse",
    "PETS": "cat dog", "SPORT": "ski surf football", "FOOD": "food fruit cake"}
YEARS = [0, 1, 2, 5, 10]


def add_arguments(parser):
    signin.add_arguments(parser)
    parser.add_argument("--google-page-size", type=int, default=5, help="most items per Google Photos page (default 5)")


def _id(text, prefix):
    return prefix + base64.urlsafe_b64encode(hashlib.sha1(text.encode()).digest()).decode().rstrip("=")


def error(status, message, code_name):
    return core.json_reply({"error": {"code": status, "message": message, "status": code_name}}, status)


# ---------------------------------------------------------------- the library
def items():
    """[(photo, item dict, creation date, favourite, categories)] newest first."""
    out = []
    for i, p in enumerate(photolib.all_photos()):
        day = date.today() - timedelta(days=(p.number % 5) - 2)
        try:
            day = day.replace(year=day.year - YEARS[i % len(YEARS)])
        except ValueError:          # 29 February
            day = day.replace(year=day.year - YEARS[i % len(YEARS)], day=28)
        taken = datetime(day.year, day.month, day.day) + timedelta(seconds=p.number % 86400)
        item_id = _id("item:" + p.id, "AF1Qip")
        item = {"id": item_id, "productUrl": "https://photos.google.com/lr/photo/" + item_id,
                "baseUrl": "https://lh3.googleusercontent.com/lr/" + item_id, "mimeType": p.type,
                "filename": p.file, "mediaMetadata": {"creationTime": taken.strftime("%Y-%m-%dT%H:%M:%SZ"),
                                                      "width": str(p.width), "height": str(p.height), "photo": {}}}
        if p.number % 2 == 0:
            item["description"] = p.title
        cats = set(c for c, words in CATEGORIES.items() if any(n.startswith(w) for w in words.split() for n in p.words))
        out.append((p, item, day, p.number % 3 == 0, cats))
    return sorted(out, key=lambda e: e[1]["mediaMetadata"]["creationTime"], reverse=True)


def albums(shared):
    photos = photolib.all_photos()
    if shared:
        words = sorted(set(p.words[0] for p in photos if p.words))
        return [(_id("shared:" + w, "AAsh"), "%s's photos" % w.capitalize(), [p for p in photos if p.words[:1] == [w]])
                for w in words]
    words = sorted(set(w for p in photos for w in p.words))
    return [(_id("album:" + w, "AAal"), w.capitalize(), [p for p in photos if w in p.words])
            for w in words if sum(w in p.words for p in photos) >= 2]


def page(request, entries, query, size):
    """(entries of the page, next page token or None): tokens carry the offset and the query's hash."""
    tag = hashlib.md5(json.dumps(query, sort_keys=True).encode()).hexdigest()[:8]
    token, offset = request.arg("pageToken") or (request.json() or {}).get("pageToken"), 0
    if token:
        offset_text, _, token_tag = token.partition(".")
        if token_tag != tag or not offset_text.isdigit():
            raise ValueError("Invalid page token.")
        offset = int(offset_text)
    size = min(size, core.CONFIG["args"].google_page_size)
    return entries[offset:offset + size], ("%d.%s" % (offset + size, tag) if offset + size < len(entries) else None)


# ---------------------------------------------------------------- sign-in (signin.py)
def token(request):
    if request.method != "POST" or not request.arg("client_id") or not request.arg("client_secret"):
        return core.json_reply({"error": "invalid_client", "error_description": "Unauthorized"}, 401)
    status, reply = signin.token(request, "google")
    reply.pop("user", None)
    return core.json_reply(dict(reply, scope=SCOPE) if status == 200 else reply, status)


def token_info(request):
    """The token check reads the token from the query."""
    request.headers["Authorization"] = "Bearer " + (request.arg("access_token") or "")
    if signin.user(request, "google") is None:
        return core.json_reply({"error": "invalid_token", "error_description": "Invalid Value"}, 400)
    return core.json_reply({"issued_to": request.arg("access_token")[:12], "scope": SCOPE, "access_type": "offline"})


# ---------------------------------------------------------------- Library API
def search(request):
    body = request.json() or {}
    query = {k: v for k, v in body.items() if k != "pageToken"}
    size = int(body.get("pageSize") or 25)
    if not 0 < size <= 100:
        return error(400, "Invalid page size.", "INVALID_ARGUMENT")
    entries, filters = items(), body.get("filters") or {}
    if "albumId" in body:
        if filters:
            return error(400, "Album id and filters cannot both be set.", "INVALID_ARGUMENT")
        album = next((a for a in albums(False) + albums(True) if a[0] == body["albumId"]), None)
        if album is None:
            return error(400, "Invalid album id.", "INVALID_ARGUMENT")
        entries = [e for e in sorted(entries, key=lambda e: e[0].file) if e[0] in album[2]]
    types = (filters.get("mediaTypeFilter") or {}).get("mediaTypes") or ["ALL_MEDIA"]
    if not set(types) & {"PHOTO", "ALL_MEDIA"}:
        entries = []
    dates = filters.get("dateFilter") or {}
    if dates:
        def day(d):
            return date(d["year"], d.get("month") or 1, d.get("day") or 1)
        ranges = [(day(r["startDate"]), day(r["endDate"])) for r in dates.get("ranges", [])]
        ranges += [(day(d), day(d)) for d in dates.get("dates", [])]
        entries = [e for e in entries if any(a <= e[2] <= b for a, b in ranges)]
    content = filters.get("contentFilter") or {}
    if content.get("includedContentCategories"):
        entries = [e for e in entries if e[4] & set(content["includedContentCategories"])]
    entries = [e for e in entries if not e[4] & set(content.get("excludedContentCategories") or [])]
    if "FAVORITES" in ((filters.get("featureFilter") or {}).get("includedFeatures") or []):
        entries = [e for e in entries if e[3]]
    try:
        shown, next_token = page(request, entries, query, size)
    except ValueError as e:
        return error(400, str(e), "INVALID_ARGUMENT")
    reply = {"mediaItems": [e[1] for e in shown]} if shown else {}
    if next_token:
        reply["nextPageToken"] = next_token
    return core.json_reply(reply)


def album_list(request, shared):
    size = int(request.arg("pageSize") or 20)
    if not 0 < size <= 50:
        return error(400, "Invalid page size.", "INVALID_ARGUMENT")
    try:
        shown, next_token = page(request, albums(shared), {"shared": shared}, size)
    except ValueError as e:
        return error(400, str(e), "INVALID_ARGUMENT")
    key = "sharedAlbums" if shared else "albums"
    reply = {key: [{"id": a[0], "title": a[1], "mediaItemsCount": str(len(a[2])),
                    "productUrl": "https://photos.google.com/lr/album/" + a[0]} for a in shown]} if shown else {}
    if next_token:
        reply["nextPageToken"] = next_token
    return core.json_reply(reply)


def library(request):
    if signin.user(request, "google") is None:
        return error(401, "Request had invalid authentication credentials. Expected OAuth 2 access token, login "
                          "cookie or other valid authentication credential.", "UNAUTHENTICATED")
    path = request.path[len("/v1/"):]
    if path == "mediaItems:search" and request.method == "POST":
        return search(request)
    if path in ("albums", "sharedAlbums") and request.method == "GET":
        return album_list(request, path == "sharedAlbums")
    if path.startswith("mediaItems/"):
        entry = next((e for e in items() if e[1]["id"] == path[len("mediaItems/"):]), None)
        return core.json_reply(entry[1]) if entry else error(404, "Requested entity was not found.", "NOT_FOUND")
    return error(404, "Method not found.", "NOT_FOUND")


def picture(request):
    item_id, _, options = request.path[len("/lr/"):].partition("=")
    p = next((e[0] for e in items() if e[1]["id"] == item_id), None)
    if p is None:
        return core.text(404, "webstandin: no such Google Photos picture")
    size = dict((o[0], int(o[1:])) for o in options.split("-") if len(o) > 1 and o[0] in "wh" and o[1:].isdigit())
    if options == "d":
        return photolib.response(p)
    return photolib.response(p, size.get("w", 512 if not size else None), size.get("h", 512 if not size else None))


def handle(request):
    if request.host == "accounts.google.com":
        if request.path != "/o/oauth2/auth" or request.arg("response_type") != "code":
            return None
        return signin.authorise_page(request, "google", "Google")
    if request.host == "oauth2.googleapis.com":
        return token(request) if request.path == "/token" else None
    if request.host == "www.googleapis.com":
        return token_info(request) if request.path == "/oauth2/v1/tokeninfo" else None
    if request.host == "lh3.googleusercontent.com":
        return picture(request)
    return library(request)
