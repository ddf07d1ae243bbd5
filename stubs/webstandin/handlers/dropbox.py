"""Dropbox (Dropbox.cs, DropboxFolderBrowserDialog, DropboxSwitcher), the folders being drive.py's
tree of the photo library:
  www.dropbox.com/oauth2/authorize          the sign-in page showing the code (signin.py)
  api.dropbox.com/oauth2/token              grant_type=authorization_code (code) or refresh_token
  api.dropboxapi.com/2/files/list_folder    POST {"path"}, Bearer: entries (.tag folder|file,
                                            name, path_display, ...), cursor, has_more
  api.dropboxapi.com/2/files/list_folder/continue   POST {"cursor"}
  content.dropboxapi.com/2/files/download, /2/files/get_thumbnail   Dropbox-API-Arg {"path",
                                            "size": {".tag": "wWhH"}}: the picture (resized)
An expired or unknown token gets 401 expired_access_token / invalid_access_token."""
import base64
import json
import re
import zlib

import core
import drive
import photolib
import signin

HOSTS = ["www.dropbox.com", "api.dropbox.com", "api.dropboxapi.com", "content.dropboxapi.com"]


def add_arguments(parser):
    signin.add_arguments(parser)
    drive.add_arguments(parser)


def _error(status, summary):
    tag = summary.split("/")[0]
    return core.json_reply({"error_summary": summary + "/..", "error": {".tag": tag}}, status)


def _entry(folder, photo=None):
    path = folder.file_path(photo) if photo else folder.path
    entry = {".tag": "file" if photo else "folder", "name": path.rsplit("/", 1)[-1], "path_lower": path.lower(),
             "path_display": path, "id": "id:%08x" % (photo.number if photo else zlib.crc32(path.lower().encode()))}
    if photo:
        modified = photo.date.strftime("%Y-%m-%dT%H:%M:%SZ")
        entry.update(size=photo.bytes, client_modified=modified, server_modified=modified, rev="%09x" % photo.number)
    return entry


def _list(path, offset, limit):
    folder = drive.find(path)
    if folder is None:
        return _error(409, "path/not_found")
    entries = [_entry(f) for f in folder.folders] + [_entry(folder, p) for p in folder.files]
    end = offset + drive.page_size(limit)
    cursor = base64.urlsafe_b64encode(json.dumps([folder.path, end, limit]).encode()).decode()
    return core.json_reply({"entries": entries[offset:end], "cursor": cursor, "has_more": end < len(entries)})


def handle(request):
    if request.host == "www.dropbox.com":
        return signin.authorise_page(request, "dropbox", "Dropbox") if request.path == "/oauth2/authorize" else None
    if request.host == "api.dropbox.com":
        if request.path != "/oauth2/token":
            return None
        status, reply = signin.token(request, "dropbox")
        if status == 200:
            reply.update(uid=str(zlib.crc32(reply["user"].encode())), account_id="dbid:" + reply.pop("user"))
        return core.json_reply(reply, status)
    if signin.user(request, "dropbox") is None:
        return _error(401, "expired_access_token" if request.bearer() else "invalid_access_token")
    if request.host == "api.dropboxapi.com":
        args = request.json() or {}
        if request.path == "/2/files/list_folder":
            return _list(args.get("path", ""), 0, args.get("limit"))
        if request.path == "/2/files/list_folder/continue":
            try:
                path, offset, limit = json.loads(base64.urlsafe_b64decode(args.get("cursor", "").encode()))
            except ValueError:
                return _error(409, "reset")
            return _list(path, offset, limit)
        return None
    try:
        args = json.loads(request.headers.get("Dropbox-API-Arg") or "{}")
    except ValueError:
        return _error(400, "invalid_argument")
    folder, photo = drive.find_file(args.get("path"))
    if photo is None:
        return _error(409, "path/not_found")
    size = re.match(r"w(\d+)h(\d+)$", (args.get("size") or {}).get(".tag", ""))
    if request.path == "/2/files/download":
        response = photolib.response(photo)
    elif request.path == "/2/files/get_thumbnail":
        response = photolib.response(photo, *(map(int, size.groups()) if size else (64, 64)))
    else:
        return None
    response.headers["Dropbox-API-Result"] = json.dumps(_entry(folder, photo))
    return response
