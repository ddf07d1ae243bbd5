"""The update check (CheckVersion.cs): URLsAndKeys.VersionCheckURL (read from the program's
URLsAndKeys.resx, default https://www.example.com/backgroundswitcher/version.xml)
answers <version><latest version=".." download=".."/>[<latestbeta .../>]</version>.

The latest version, in this order: the query (?latest=V&beta=V, ?malformed=1), the state file
STATE/latest_version (line 1: the release, optional line 2: the beta; a line "malformed" makes the
reply broken XML), --latest-version/--latest-beta, else the program's own version (the csproj's
<Version>). The download URLs and the pages of SwitcherURL's folder are served as small pages."""
import os
import re
import urllib.parse

import core
from core import escape, quoteattr

_url = urllib.parse.urlsplit(core.resx("VersionCheckURL", "https://www.example.com/backgroundswitcher/version.xml"))
HOSTS = [_url.hostname]
PATHS = [_url.path.rsplit("/", 1)[0] + "/"]


def add_arguments(parser):
    parser.add_argument("--latest-version", help="the release version the update check answers")
    parser.add_argument("--latest-beta", help="the beta version the update check answers (default: none)")


def _own_version():
    csproj = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "..", "src", "BackgroundSwitcher.csproj")
    try:
        with open(csproj) as f:
            m = re.search(r"<Version>([^<]+)</Version>", f.read())
            return m.group(1) if m else "1.0.0.0"
    except OSError:
        return "1.0.0.0"


def _configured():
    """(release, beta, malformed) from the state file, the options or the program's version."""
    args = core.CONFIG["args"]
    release, beta, malformed = args.latest_version or _own_version(), args.latest_beta, False
    path = os.path.join(core.CONFIG["state"], "latest_version")
    if os.path.exists(path):
        with open(path) as f:
            lines = [line.strip() for line in f if line.strip()]
        malformed = "malformed" in lines
        versions = [line for line in lines if line != "malformed"]
        release = versions[0] if versions else release
        beta = versions[1] if len(versions) > 1 else None
    return release, beta, malformed


def handle(request):
    folder = PATHS[0]
    release, beta, malformed = _configured()
    release = request.arg("latest", release)
    beta = request.arg("beta", beta)
    malformed = malformed or request.arg("malformed") == "1"
    if request.path == _url.path:
        download = "%s%sdownload/%s" % (request.base, folder, "%s")
        body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<version>\n  <latest version=%s download=%s/>\n" % (
            quoteattr(release or ""), quoteattr(download % release))
        if beta:
            body += "  <latestbeta version=%s download=%s/>\n" % (quoteattr(beta), quoteattr(download % beta))
        body += "</version>\n"
        if malformed:
            body = body[:len(body) // 2]     # cut off in the middle: not XML any more
        return core.xml(body)
    if request.path.startswith(folder):
        rest = request.path[len(folder):]
        version = rest[len("download/"):] if rest.startswith("download/") else release
        return core.html("<html><head><title>Background Switcher %s</title></head><body><h1>Background Switcher %s"
                         "</h1><p>%s</p></body></html>" % (escape(version), escape(version), escape(request.url)))
    return None
