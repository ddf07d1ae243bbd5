"""The folder tree that the stand-ins of the file services (Dropbox, OneDrive) serve, made from the
photo library: pictures that share a file-name word with another picture go into a folder named
after the first such word, capitalised (green_forest_path.jpg and white_winter_forest.jpg make
/Forest), and inside it the same again with the words left; the others stay where they are. So
the root holds some pictures and a few folders, and every picture is in exactly one folder.
Listings are paged --drive-page-size entries at a time (default 4) unless the request asks."""
from collections import Counter

import core
import photolib


def add_arguments(parser):
    if parser.get_default("drive_page_size") is None:
        parser.add_argument("--drive-page-size", type=int, default=4,
                            help="entries per page of a Dropbox or OneDrive folder listing")


def page_size(asked=None):
    try:
        return max(1, int(asked))
    except (TypeError, ValueError):
        return core.CONFIG["args"].drive_page_size


class Folder:
    def __init__(self, path, photos, taken=()):
        self.path = path                # "" for the root, else "/Forest", "/Forest/Green", ...
        self.name = path.rsplit("/", 1)[-1]
        counts = Counter(w for p in photos for w in set(p.words) if w not in taken)
        groups, self.files = {}, []
        for p in photos:
            shared = [w for w in p.words if w not in taken and counts[w] > 1]
            if shared:
                groups.setdefault(shared[0], []).append(p)
            else:
                self.files.append(p)
        self.folders = [Folder("%s/%s" % (path, w.capitalize()), group, taken + (w,))
                        for w, group in sorted(groups.items())]

    def file_path(self, photo):
        return "%s/%s" % (self.path, photo.file)

    def walk(self):
        yield self
        for f in self.folders:
            yield from f.walk()


def root():
    return Folder("", photolib.all_photos())


def find(path):
    """The folder at path ("", "/" or "/a/b", any case), or None."""
    path = "/" + (path or "").strip("/").lower()
    for folder in root().walk():
        if (folder.path or "/").lower() == path:
            return folder
    return None


def find_file(path):
    """(folder, photo) of the file at path (any case), or (None, None)."""
    folder_path, _, name = (path or "").rpartition("/")
    folder = find(folder_path)
    for p in folder.files if folder else []:
        if p.file.lower() == name.lower():
            return folder, p
    return None, None
