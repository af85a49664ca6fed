"""Stand-in for the upgrade host (not the real CDN): serves the auto-upgrade manifest and the installer
zip files kept in this module's DATA folder, e.g. GET /upgrade/EditAutoupdate4.json, GET /upgrade/Setup.msi.zip.
Put the files there by hand; the manifest names the zip's URL and SHA1."""
import os

DATA = "stub-data/upgrade"

TYPES = {".json": "application/json", ".zip": "application/zip"}


def get_file(request, match):
    path = os.path.join(DATA, match.group(1))
    if not os.path.isfile(path):
        return 404, {"Content-Type": "text/plain"}, b"not found"
    with open(path, "rb") as f:
        body = f.read()
    return 200, {"Content-Type": TYPES.get(os.path.splitext(path)[1], "application/octet-stream")}, body


ROUTES = [("GET", r"/upgrade/([^/]+)", get_file)]
