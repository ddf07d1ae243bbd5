"""Picture feeds (the program's RSS source, RSSFeed.cs), computed from the photo library and the
query: https://feeds.example.com/ (or http://) with
  /rss?q=words      RSS 2.0 with MediaRSS (media:content in two sizes, media:thumbnail, credit)
  /enclosure?q=     RSS 2.0 with <enclosure type="image/jpeg"> only
  /atom?q=          plain Atom 1.0 (links rel=enclosure): the program says it does not read it
  /google?q=        Google (Picasa Web Albums) Atom photo feed; imgmax=N and thumbsize=72,144
                    size its pictures as Picasa did
  /text?q=          RSS 2.0 whose items have no picture
  /photos/FILE?w=&h=&crop=1  the pictures;  /photo/ID  a picture's page
q: words that the file names must contain (none: every picture); n: at most n items."""
from email.utils import format_datetime

import core
import photolib
from core import escape, quoteattr

HOSTS = ["feeds.example.com"]
MEDIA = core.resx("MediaRSSNamespace", "http://search.yahoo.com/mrss/")
ATOM = core.resx("AtomNamespace", "http://www.w3.org/2005/Atom")
GPHOTO = core.resx("GooglePhotoNamespace", "http://schemas.google.com/") + "photos/2007"


def handle(request):
    photos = photolib.search(request.arg("q"))
    n = request.arg("n")
    if n and n.isdigit():
        photos = photos[:int(n)]
    feed = FEEDS.get(request.path.rstrip("/"))
    if feed:
        return core.xml(feed(request, photos), content_type=feed.content_type)
    if request.path.startswith("/photo/"):
        photo = photolib.get(request.path[7:])
        if photo:
            return core.html("<html><head><title>%s</title></head><body><h1>%s</h1><img src=%s width=%d height=%d>"
                             "</body></html>" % (escape(photo.title), escape(photo.title),
                                                 quoteattr(photolib.url(request.base, photo)), photo.width, photo.height))
    if request.path == "/":
        return core.html("<html><body><h1>Picture feeds</h1><ul>%s</ul></body></html>" % "".join(
            "<li><a href=%s>%s</a></li>" % (quoteattr(request.base + p), p) for p in sorted(FEEDS)))
    return photolib.serve(request)


def _title(request, kind):
    q = request.arg("q")
    return "%s of %s" % (kind, ("pictures matching '%s'" % q) if q else "every picture")


def _page(request, photo):
    return "%s/photo/%s" % (request.base, photo.id)


def rss(request, photos, media=True, enclosure=False):
    items = []
    for p in photos:
        parts = ["<title>%s</title>" % escape(p.title), "<link>%s</link>" % escape(_page(request, p)),
                 "<guid isPermaLink=\"true\">%s</guid>" % escape(_page(request, p)),
                 "<pubDate>%s</pubDate>" % format_datetime(p.date, usegmt=True),
                 "<dc:creator>webstandin</dc:creator>",
                 "<description>%s</description>" % escape("%s, %dx%d, %d bytes" % (p.title, p.width, p.height, p.bytes))]
        if media:
            parts.append("<media:title>%s</media:title>" % escape(p.title))
            medium = p.fit(1024, 1024)
            if medium != (p.width, p.height):
                parts.append(_media_content(photolib.url(request.base, p, 1024, 1024), p, *medium))
            parts.append(_media_content(photolib.url(request.base, p), p, p.width, p.height))
            for size, crop in ((150, False), (75, True)):
                w, h = p.fit(size, size, crop)
                parts.append("<media:thumbnail url=%s width=\"%d\" height=\"%d\"/>" % (
                    quoteattr(photolib.url(request.base, p, size, size, crop)), w, h))
            parts.append("<media:credit role=\"photographer\">webstandin</media:credit>")
        if enclosure:
            parts.append("<enclosure url=%s length=\"%d\" type=\"%s\"/>" % (
                quoteattr(photolib.url(request.base, p)), p.bytes, p.type))
        items.append("<item>%s</item>" % "".join(parts))
    return ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\" xmlns:media=\"%s\" "
            "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><channel><title>%s</title><link>%s</link>"
            "<description>webstandin picture feed</description>%s</channel></rss>"
            % (MEDIA, escape(_title(request, "Feed")), escape(request.url), "\n".join(items)))


def _media_content(url, photo, width, height):
    return "<media:content url=%s width=\"%d\" height=\"%d\" medium=\"image\" type=\"%s\" fileSize=\"%d\"/>" % (
        quoteattr(url), width, height, photo.type, photo.bytes)


def atom(request, photos):
    entries = "".join(
        "<entry><id>%s</id><title>%s</title><updated>%s</updated><author><name>webstandin</name></author>"
        "<link rel=\"alternate\" type=\"text/html\" href=%s/><link rel=\"enclosure\" type=\"%s\" length=\"%d\" href=%s/>"
        "<summary>%s</summary></entry>" % (
            escape(_page(request, p)), escape(p.title), p.date.isoformat(), quoteattr(_page(request, p)), p.type,
            p.bytes, quoteattr(photolib.url(request.base, p)), escape("%dx%d" % (p.width, p.height)))
        for p in photos)
    return ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<feed xmlns=\"%s\"><id>%s</id><title>%s</title>"
            "<updated>%s</updated>%s</feed>" % (ATOM, escape(request.url), escape(_title(request, "Atom feed")),
                                                _updated(photos), entries))


def google(request, photos):
    imgmax = request.arg("imgmax", "")
    imgmax = int(imgmax.rstrip("cdu")) if imgmax.rstrip("cdu").isdigit() else None
    thumbsizes = [int(t.rstrip("cu")) for t in request.arg("thumbsize", "72,144,288").split(",") if t.rstrip("cu").isdigit()]
    entries = []
    for p in photos:
        w, h = p.fit(imgmax, imgmax)
        thumbs = "".join("<media:thumbnail url=%s width=\"%d\" height=\"%d\"/>" % (
            quoteattr(photolib.url(request.base, p, t, t)), *p.fit(t, t)) for t in thumbsizes)
        entries.append(
            "<entry><id>%s</id><published>%s</published><updated>%s</updated><title type=\"text\">%s</title>"
            "<summary type=\"text\">%s</summary><content type=\"%s\" src=%s/>"
            "<link rel=\"alternate\" type=\"text/html\" href=%s/><author><name>webstandin</name></author>"
            "<gphoto:id>%d</gphoto:id><gphoto:width>%d</gphoto:width><gphoto:height>%d</gphoto:height>"
            "<gphoto:size>%d</gphoto:size><media:group><media:title type=\"plain\">%s</media:title>"
            "<media:content url=%s width=\"%d\" height=\"%d\" type=\"%s\" medium=\"image\"/>%s"
            "<media:credit>webstandin</media:credit></media:group></entry>" % (
                escape(_page(request, p)), p.date.isoformat(), p.date.isoformat(), escape(p.title), escape(p.file),
                p.type, quoteattr(photolib.url(request.base, p, imgmax, imgmax)), quoteattr(_page(request, p)),
                p.number, p.width, p.height, p.bytes, escape(p.title),
                quoteattr(photolib.url(request.base, p, imgmax, imgmax)), w, h, p.type, thumbs))
    return ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<feed xmlns=\"%s\" xmlns:media=\"%s\" xmlns:gphoto=\"%s\" "
            "xmlns:openSearch=\"http://a9.com/-/spec/opensearchrss/1.0/\"><id>%s</id><updated>%s</updated>"
            "<title type=\"text\">%s</title><author><name>webstandin</name></author>"
            "<link rel=\"self\" type=\"application/atom+xml\" href=%s/><openSearch:totalResults>%d</openSearch:totalResults>"
            "<gphoto:user>webstandin</gphoto:user>%s</feed>" % (
                ATOM, MEDIA, GPHOTO, escape(request.url), _updated(photos), escape(_title(request, "Photos")),
                quoteattr(request.url), len(photos), "\n".join(entries)))


def _updated(photos):
    return max(p.date for p in photos).isoformat() if photos else "1970-01-01T00:00:00+00:00"


FEEDS = {
    "/rss": rss,
    "/enclosure": lambda request, photos: rss(request, photos, media=False, enclosure=True),
    "/text": lambda request, photos: rss(request, photos, media=False),
    "/atom": atom,
    "/google": google,
}
for _path, _feed in FEEDS.items():
    _feed.content_type = "application/atom+xml; charset=utf-8" if _path in ("/atom", "/google") \
        else "application/rss+xml; charset=utf-8"
