"""OneDrive (Providers/OneDrive: OneDrive.cs, OneDriveSwitcher), the folders being drive.py's tree of
the photo library:
  login.live.com/oauth20_authorize.srf      the sign-in page showing the code (signin.py)
  login.live.com/oauth20_token.srf          POST form grant_type=authorization_code (code) or
                                            refresh_token: access_token, refresh_token, user_id
  api.onedrive.com/v1.0/drive/root/children, /v1.0/drive/root:/A/B:/children, /v1.0/drive/items/ID/children
                                            Bearer: {"value": [items], "@odata.nextLink"} paged by
                                            $top (default --drive-page-size) and $skiptoken
  api.onedrive.com/v1.0/drive/items/ID/content, .../thumbnails/0/small|medium|large/content
                                            the picture, or its 96, 176 or 1920 box
  onedrive.live.com/?id=ID                  an item's web page (webUrl)
Every API call without a good token gets 401 {"error": {"code": "unauthenticated"}}."""
import re
import urllib.parse
import zlib

import core
import drive
import photolib
import signin
from core import escape

HOSTS = ["login.live.com", "api.onedrive.com", "onedrive.live.com"]
API = "https://api.onedrive.com/v1.0"
THUMBNAILS = {"small": 96, "medium": 176, "large": 1920}


def add_arguments(parser):
    signin.add_arguments(parser)
    drive.add_arguments(parser)


def _error(status, code, message):
    return core.json_reply({"error": {"code": code, "message": message}}, status)


def _id(path):
    return "%08X!%d" % (zlib.crc32(path.lower().encode()), len(path.split("/")))


def _item(folder, photo=None):
    path = folder.file_path(photo) if photo else folder.path
    item = {"id": _id(path), "name": path.rsplit("/", 1)[-1] or "root", "webUrl": "https://onedrive.live.com/?id=" + _id(path),
            "parentReference": {"path": "/drive/root:" + path.rsplit("/", 1)[0]}}
    if photo is None:
        item["folder"] = {"childCount": len(folder.folders) + len(folder.files)}
        return item
    date = photo.date.strftime("%Y-%m-%dT%H:%M:%SZ")
    item.update(size=photo.bytes, createdDateTime=date, lastModifiedDateTime=date, file={"mimeType": photo.type},
                image={"width": photo.width, "height": photo.height}, photo={"takenDateTime": date},
                createdBy={"user": {"displayName": photo.words[0].capitalize()}})
    return item


def _find(item_id):
    """(folder, photo or None) of an item id, or (None, None)."""
    for folder in drive.root().walk():
        if _id(folder.path) == item_id:
            return folder, None
        for p in folder.files:
            if _id(folder.file_path(p)) == item_id:
                return folder, p
    return None, None


def _children(request, folder):
    items = [_item(f) for f in folder.folders] + [_item(folder, p) for p in folder.files]
    top, skip = drive.page_size(request.arg("$top")), int(request.arg("$skiptoken") or 0)
    reply = {"value": items[skip:skip + top]}
    if skip + top < len(items):
        query = [(k, v) for k, v in request.query_list if k != "$skiptoken"] + [("$skiptoken", str(skip + top))]
        reply["@odata.nextLink"] = request.base + request.raw_path + "?" + urllib.parse.urlencode(query, safe="$")
    return core.json_reply(reply)


def handle(request):
    if request.host == "login.live.com":
        if request.path == "/oauth20_authorize.srf":
            return signin.authorise_page(request, "onedrive", "Microsoft account")
        if request.path == "/oauth20_token.srf":
            status, reply = signin.token(request, "onedrive")
            if status == 200:
                reply.update(user_id="%016x" % zlib.crc32(reply.pop("user").encode()), scope="onedrive.readonly wl.offline_access")
            return core.json_reply(reply, status)
        return None
    if request.host == "onedrive.live.com":
        folder, photo = _find(request.arg("id"))
        if folder is None:
            return None
        return core.html("<html><body><h1>%s</h1></body></html>" % escape(folder.file_path(photo) if photo else folder.path or "/"))
    if signin.user(request, "onedrive") is None:
        return _error(401, "unauthenticated", "The access token is missing, invalid or has expired.")
    m = re.match(r"/v1\.0/drive/(?:root(?::/(.+?):)?|items/([^/]+))(/.*)?$", request.path)
    if not m:
        return None
    if m.group(2):
        folder, photo = _find(m.group(2))
    else:
        folder, photo = drive.find(m.group(1) or ""), None
        if folder is None:
            folder, photo = drive.find_file(m.group(1))
    if folder is None:
        return _error(404, "itemNotFound", "Item does not exist")
    rest = m.group(3) or ""
    if rest == "/children" and photo is None:
        return _children(request, folder)
    if rest == "" or rest == "/":
        return core.json_reply(_item(folder, photo))
    if photo is None:
        return _error(404, "itemNotFound", "A folder has no content")
    if rest == "/content":
        return photolib.response(photo)
    size = re.match(r"/thumbnails/0/(small|medium|large)/content$", rest)
    if size:
        return photolib.response(photo, THUMBNAILS[size.group(1)], THUMBNAILS[size.group(1)])
    return None
