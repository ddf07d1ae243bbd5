"""Flickr (Flickr.cs, FlickrSwitcher.cs): the REST API at https://www.flickr.com/services/rest/ (XML
replies, <rsp stat="ok">), its OAuth 1.0a sign-in at /services/oauth/{request_token,authorize,
access_token}, photo and group pages, and the pictures at https://live.staticflickr.com/.

Requests carry api_key = URLsAndKeys.FlickrKey, or instead an OAuth 1.0a Authorization header whose
HMAC-SHA1 signature is checked with URLsAndKeys.FlickrSharedSecret and the token secret.

The world, computed from the photo library: a picture's owner is the first word of its file name
(user name and path alias that word, NSID from its hash, e-mail <word>@example.com); its tags are the
words of its name, except that pictures whose number is divisible by 4 are untagged; its date taken
and interestingness come from its hash. A user's sets are the other words of their pictures (each
set holds every picture with that word), in one collection; their favourites (and the one gallery)
are other owners' pictures sharing a word with theirs. A group /groups/<name> pools the pictures
matching the name's words. Interesting photos of a day: two thirds of the library, ordered by a hash
of the picture and the day. The signed-in account (OAuth) is the first picture's owner.
Every user also has a token of the sign-in from before OAuth, made at start and kept in
STATE/oauth1-flickr.json under "old" (user name: token and NSID); flickr.auth.oauth.getAccessToken,
signed with api_sig, trades it for an OAuth access token of that user.
Sizes as Flickr's (s 75 and q 150 square, t 100, m 240, n 320, - 500, z 640, c 800, b 1024, h 1600,
k 2048, o original), never larger than the original; url_o is left out of lists for pictures
whose number is divisible by 3 (getSizes still gives the original)."""
import hashlib
import json
import math
import re
import threading
from datetime import date, datetime, timedelta

import core
import oauth1
import photolib
from core import escape, quoteattr

HOSTS = ["www.flickr.com", "api.flickr.com", "flickr.com", "*.staticflickr.com"]
API_KEY = core.resx("FlickrKey", "")
OAUTH = oauth1.Service("flickr", API_KEY, core.resx("FlickrSharedSecret", ""))
IMAGES = "https://live.staticflickr.com"
SIZES = [("Square", "s", 75, True), ("Large Square", "q", 150, True), ("Thumbnail", "t", 100, False),
         ("Small", "m", 240, False), ("Small 320", "n", 320, False), ("Medium", "", 500, False),
         ("Medium 640", "z", 640, False), ("Medium 800", "c", 800, False), ("Large", "b", 1024, False),
         ("Large 1600", "h", 1600, False), ("Large 2048", "k", 2048, False)]
EXTRA_SIZES = {"sq": "s", "m": "m", "z": "z", "l": "b", "o": "o"}
_lock = threading.Lock()


class Fail(Exception):
    def __init__(self, code, msg):
        Exception.__init__(self, msg)
        self.code, self.msg = code, msg


def _num(text):
    return int(hashlib.md5(text.encode()).hexdigest()[:12], 16)


# ---------------------------------------------------------------- the world
def owner(p):
    return p.words[0] if p.words else "flickr"


def nsid(user):
    return "%d@N0%d" % (_num("user:" + user) % 10 ** 8 + 10 ** 7, _num(user) % 9 + 1)


def users():
    return sorted(set(owner(p) for p in photolib.all_photos()))


def user_by_nsid(user_id):
    for u in users():
        if nsid(u) == user_id:
            return u
    raise Fail(2, "Unknown user")


def tags(p):
    return [] if p.number % 4 == 0 else p.words


def taken(p):
    return datetime(2012, 1, 1) + timedelta(seconds=p.number % (3650 * 86400))


def own(user):
    return [p for p in photolib.all_photos() if owner(p) == user]


def favourites(user):
    words = set(w for p in own(user) for w in p.words) - {user}
    favs = [p for p in photolib.all_photos() if owner(p) != user and words & set(p.words)]
    if not favs:
        others = [p for p in photolib.all_photos() if owner(p) != user]
        favs = others[:2]
    return favs


def user_sets(user):
    """[(id, word)] of the user's sets."""
    words = sorted(set(w for p in own(user) for w in p.words) - {user})
    return [("72157%012d" % (_num("set:%s:%s" % (user, w)) % 10 ** 12), w) for w in words]


def gallery_id(user):
    return "%d-72157%012d" % (_num(user) % 10 ** 8, _num("gallery:" + user) % 10 ** 12)


def collection_id(user):
    return "%d-72157%012d" % (_num(user) % 10 ** 8, _num("collection:" + user) % 10 ** 12)


def interesting(day):
    photos = sorted(photolib.all_photos(), key=lambda p: _num("%s:%s" % (p.id, day)))
    return photos[:int(math.ceil(len(photos) * 2 / 3.0))]


def _groups():
    try:
        with open(core.state_path("flickr-groups.json")) as f:
            return json.load(f)
    except (OSError, ValueError):
        return {}


def group_id(name):
    gid = "%d@N2%d" % (_num("group:" + name) % 10 ** 8 + 10 ** 7, _num(name) % 9 + 1)
    with _lock:
        groups = _groups()
        if groups.get(gid) != name:
            groups[gid] = name
            with open(core.state_path("flickr-groups.json"), "w") as f:
                json.dump(groups, f)
    return gid


def secret(p):
    return hashlib.md5(("secret:" + p.id).encode()).hexdigest()[:10]


def server(p):
    return str(p.number % 9000 + 1000)


def sizes(p):
    """[(label, suffix, width, height)] the picture is offered in, the original last."""
    out = []
    for label, suffix, edge, crop in SIZES:
        if crop or edge <= max(p.width, p.height):
            out.append((label, suffix) + p.fit(edge, edge, crop))
    return out + [("Original", "o", p.width, p.height)]


def image_url(p, suffix):
    return "%s/%s/%s_%s%s.%s" % (IMAGES, server(p), p.number, secret(p), "_" + suffix if suffix else "",
                                 "png" if p.type == "image/png" else "jpg")


# ---------------------------------------------------------------- XML
def photo_xml(p, extras, in_set=False):
    e = set(x.strip() for x in extras.split(","))
    attrs = [("id", p.number), ("secret", secret(p)), ("server", server(p)), ("farm", p.number % 9 + 1),
             ("title", p.title), ("ispublic", 1), ("isfriend", 0), ("isfamily", 0)]
    if not in_set:
        attrs.insert(1, ("owner", nsid(owner(p))))
    if "rotation" in e:
        attrs.append(("rotation", 0))
    if "date_taken" in e:
        attrs += [("datetaken", taken(p).strftime("%Y-%m-%d %H:%M:%S")), ("datetakengranularity", 0),
                  ("datetakenunknown", 0)]
    if "owner_name" in e:
        attrs.append(("ownername", owner(p)))
    if "path_alias" in e:
        attrs.append(("pathalias", owner(p)))
    if "tags" in e:
        attrs.append(("tags", " ".join(tags(p))))
    if "o_dims" in e:
        attrs += [("o_width", p.width), ("o_height", p.height)]
    offered = dict((s[1], s[2:]) for s in sizes(p))
    for extra, suffix in sorted(EXTRA_SIZES.items()):
        if "url_" + extra in e and suffix in offered and not (suffix == "o" and p.number % 3 == 0):
            attrs += [("url_" + extra, image_url(p, suffix)), ("height_" + extra, offered[suffix][1]),
                      ("width_" + extra, offered[suffix][0])]
    return "<photo %s/>" % " ".join("%s=%s" % (k, quoteattr(str(v))) for k, v in attrs)


def photo_list(request, photos, element="photos", extra_attrs=""):
    per_page = _int(request.arg("per_page"), 100)
    per_page = 100 if per_page <= 0 else min(per_page, 500)
    page = max(1, _int(request.arg("page"), 1))
    items, pages = photolib.page(photos, page, per_page)
    extras = request.arg("extras", "")
    return '<%s page="%d" pages="%d" perpage="%d" total="%d"%s>%s</%s>' % (
        element, page, pages, per_page, len(photos), extra_attrs,
        "".join(photo_xml(p, extras, element == "photoset") for p in items), element)


def _int(value, default):
    try:
        return int(value)
    except (TypeError, ValueError):
        return default


# ---------------------------------------------------------------- REST methods
def search(request):
    photos = photolib.all_photos()
    if not (request.arg("user_id") or request.arg("tags") or request.arg("text")):
        raise Fail(3, "Parameterless searches have been disabled. Please use flickr.photos.getRecent instead.")
    if request.arg("user_id"):
        photos = [p for p in photos if owner(p) == user_by_nsid(request.arg("user_id"))]
    wanted = [re.sub(r"[^a-z0-9]", "", t.lower()) for t in (request.arg("tags") or "").split(",")]
    wanted = [t for t in wanted if t]
    if wanted:
        match = all if request.arg("tag_mode") == "all" else any
        photos = [p for p in photos if match(t in tags(p) for t in wanted)]
    if request.arg("text"):
        photos = [p for p in photos if p.matches(request.arg("text"))]
    sort = request.arg("sort", "date-posted-desc")
    if sort == "interestingness-desc":
        photos.sort(key=lambda p: _num("interesting:" + p.id))
    elif sort != "relevance":
        photos.sort(key=taken, reverse=True)
    return photo_list(request, photos)


def sets_xml(user):
    return "<photosets>%s</photosets>" % "".join(
        '<photoset id="%s" photos="%d" videos="0"><title>%s</title><description/></photoset>'
        % (sid, len(photolib.search(w)), escape(w.capitalize())) for sid, w in user_sets(user))


def set_photos(request):
    for u in users():
        for sid, w in user_sets(u):
            if sid == request.arg("photoset_id"):
                return photo_list(request, photolib.search(w), "photoset", ' id="%s" owner="%s" ownername=%s title=%s' % (
                    sid, nsid(u), quoteattr(u), quoteattr(w.capitalize())))
    raise Fail(1, "Photoset not found")


def gallery_photos(request):
    for u in users():
        if gallery_id(u) == request.arg("gallery_id"):
            return photo_list(request, favourites(u))
    raise Fail(1, "Invalid gallery ID")


def galleries(request):
    user = whose(request)
    return ('<galleries page="1" pages="1" total="1"><gallery id="%s" owner="%s" username="%s" count_photos="%d" '
            'count_videos="0"><title>%s</title><description/></gallery></galleries>' % (
                gallery_id(user), nsid(user), user, len(favourites(user)), escape(user.capitalize() + "'s picks")))


def collections_xml(request):
    user = whose(request)
    cid = collection_id(user)
    if request.arg("collection_id") and request.arg("collection_id") != cid:
        raise Fail(1, "Collection not found")
    sets = "".join('<set id="%s" title=%s description=""/>' % (sid, quoteattr(w.capitalize())) for sid, w in user_sets(user))
    return ('<collections><collection id="%s" title=%s description="" iconlarge="%s" iconsmall="%s">%s'
            '</collection></collections>' % (cid, quoteattr(user.capitalize() + "'s sets"),
                                             "https://www.flickr.com/images/collection_default_l.gif",
                                             "https://www.flickr.com/images/collection_default_s.gif", sets))


def lookup_group(request):
    m = re.search(r"/groups/([^/?#]+)", request.arg("url", ""))
    if not m or not photolib.search(m.group(1)):
        raise Fail(1, "Group not found")
    name = m.group(1)
    return '<group id="%s"><groupname>%s</groupname></group>' % (group_id(name), escape(name))


def group_pool(request):
    name = _groups().get(request.arg("group_id", ""))
    if name is None:
        raise Fail(1, "Group not found")
    return photo_list(request, photolib.search(name))


def interesting_day(request):
    yesterday = date.today() - timedelta(days=1)
    try:
        day = datetime.strptime(request.arg("date"), "%Y-%m-%d").date() if request.arg("date") else yesterday
    except ValueError:
        raise Fail(1, "Not a valid date string.")
    if day > yesterday or day < date(2004, 7, 1):
        raise Fail(1, "Not a valid date string.")
    return photo_list(request, interesting(day.isoformat()))


def photo_sizes(request):
    p = photolib.get(request.arg("photo_id", ""))
    if p is None:
        raise Fail(1, "Photo not found")
    return '<sizes canblog="0" canprint="0" candownload="1">%s</sizes>' % "".join(
        '<size label="%s" width="%d" height="%d" source="%s" url="%s" media="photo"/>' % (
            label, w, h, image_url(p, suffix), photo_page(p)) for label, suffix, w, h in sizes(p))


def find_user(field, suffix=""):
    def method(request):
        wanted = (request.arg(field) or "").lower()
        for u in users():
            if wanted == u + suffix:
                return '<user id="%s" nsid="%s"><username>%s</username></user>' % (nsid(u), nsid(u), u)
        raise Fail(1, "User not found")
    return method


def person(request):
    u = user_by_nsid(request.arg("user_id"))
    return ('<person id="%s" nsid="%s" ispro="0" path_alias="%s"><username>%s</username><realname>%s</realname>'
            '<photos><count>%d</count></photos></person>' % (nsid(u), nsid(u), u, u, u.capitalize(), len(own(u))))


def signed_in_user(request):
    user = getattr(request, "flickr_user", None)
    if user is None:
        raise Fail(99, "Insufficient permissions. Method requires read privileges; none granted.")
    return user


def whose(request):
    """The user of the user_id parameter, else the signed-in one."""
    return user_by_nsid(request.arg("user_id")) if request.arg("user_id") else signed_in_user(request)


def contacts(request):
    user = signed_in_user(request)
    photos = sorted((p for p in photolib.all_photos() if owner(p) != user), key=taken, reverse=True)
    return photo_list(request, photos[:min(50, _int(request.arg("count"), 10))])


def check_token(request):
    user = signed_in_user(request)
    return ('<oauth><token>%s</token><perms>read</perms><user nsid="%s" username="%s" fullname="%s"/></oauth>'
            % (request.flickr_token, nsid(user), user, user.capitalize()))


def old_token_exchange(request):
    params = sorted((k, v) for k, v in request.query_list + request.form_list() if k != "api_sig")
    expected = hashlib.md5((OAUTH.consumer_secret + "".join(k + v for k, v in params)).encode()).hexdigest()
    if request.arg("api_sig", "").lower() != expected:
        raise Fail(96, "Invalid signature")
    fields = OAUTH.exchange_old_token(request.arg("auth_token", ""))
    if fields is None:
        raise Fail(98, "Invalid auth token")
    return '<auth><access_token oauth_token="%(oauth_token)s" oauth_token_secret="%(oauth_token_secret)s"/></auth>' % fields


METHODS = {
    "flickr.photos.search": search,
    "flickr.photos.getRecent": lambda r: photo_list(r, sorted(photolib.all_photos(), key=taken, reverse=True)),
    "flickr.interestingness.getList": interesting_day,
    "flickr.photos.getSizes": photo_sizes,
    "flickr.favorites.getList": lambda r: signed_in_user(r) and photo_list(r, favourites(whose(r))),
    "flickr.favorites.getPublicList": lambda r: photo_list(r, favourites(user_by_nsid(r.arg("user_id")))),
    "flickr.photosets.getList": lambda r: sets_xml(whose(r)),
    "flickr.photosets.getPhotos": set_photos,
    "flickr.galleries.getList": galleries,
    "flickr.galleries.getPhotos": gallery_photos,
    "flickr.groups.pools.getPhotos": group_pool,
    "flickr.urls.lookupGroup": lookup_group,
    "flickr.people.findByUsername": find_user("username"),
    "flickr.people.findByEmail": find_user("find_email", "@example.com"),
    "flickr.people.getInfo": person,
    "flickr.collections.getTree": collections_xml,
    "flickr.photos.getContactsPhotos": contacts,
    "flickr.photos.getContactsPublicPhotos": contacts,
    "flickr.test.echo": lambda r: "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in r.query_list),
    "flickr.auth.oauth.checkToken": check_token,
    "flickr.auth.oauth.getAccessToken": old_token_exchange,
}


def rest(request):
    try:
        if oauth1.header_params(request):
            params, error = OAUTH.check(request)
            if error:
                raise Fail(98, "Invalid auth token" if "token" in error else "Invalid signature")
            request.flickr_token = params["oauth_token"]
            request.flickr_user = OAUTH.user(params["oauth_token"])
        elif request.arg("api_key") != API_KEY:
            raise Fail(100, "Invalid API Key (Key has invalid format)")
        method = METHODS.get(request.arg("method"))
        if method is None:
            raise Fail(112, "Method \"%s\" not found" % request.arg("method"))
        body = '<rsp stat="ok">%s</rsp>' % method(request)
    except Fail as e:
        body = '<rsp stat="fail"><err code="%d" msg=%s/></rsp>' % (e.code, quoteattr(e.msg))
    return core.xml('<?xml version="1.0" encoding="utf-8" ?>\n' + body)


# ---------------------------------------------------------------- pages and pictures
def photo_page(p):
    return "https://www.flickr.com/photos/%s/%d/" % (owner(p), p.number)


def image(request):
    m = re.match(r"^/\d+/(\d+)_([0-9a-f]+)(?:_([a-z]))?\.\w+$", request.path)
    p = m and photolib.get(m.group(1))
    if not p or secret(p) != m.group(2):
        return core.text(404, "webstandin: no such Flickr picture")
    for label, suffix, w, h in sizes(p):
        if suffix == (m.group(3) or ""):
            return photolib.response(p, w, h, suffix in ("s", "q"))
    return core.text(404, "webstandin: size not offered for this picture")


def page(request):
    m = re.match(r"^/photos/[^/]+/(\d+)", request.path)
    p = m and photolib.get(m.group(1))
    if p:
        return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><p>by %s</p><img src=%s></body></html>"
                         % (escape(p.title), escape(p.title), escape(owner(p)), quoteattr(image_url(p, "b"))))
    return core.html("<html><head><title>Flickr</title></head><body><h1>Flickr</h1><p>%s</p></body></html>"
                     % escape(request.url))


def start():
    OAUTH.keep_old_tokens({u: {"nsid": nsid(u)} for u in users()})


def handle(request):
    if request.host.endswith("staticflickr.com"):
        return image(request)
    if request.path.rstrip("/") == "/services/rest":
        return rest(request)
    if request.path == "/services/oauth/request_token":
        return OAUTH.request_token(request)
    if request.path == "/services/oauth/authorize":
        return OAUTH.authorise_page(request, users()[0] if users() else "flickr", "Flickr", True)
    if request.path == "/services/oauth/access_token":
        user = users()[0] if users() else "flickr"
        fields, error = OAUTH.access_token(request, user)
        if error:
            return error
        return core.Response(200, "fullname=%s&oauth_token=%s&oauth_token_secret=%s&user_nsid=%s&username=%s" % (
            user.capitalize(), fields["oauth_token"], fields["oauth_token_secret"], nsid(user).replace("@", "%40"), user),
            "application/x-www-form-urlencoded")
    return page(request)
