"""Stand-in for the Milaren cloud API v2 (not the real service), served by server.py on 127.0.0.1:
OAuth tokens from an auth code and refresh (POST /oauth2/token), file information (GET /2.0/files/ID),
the current user (GET /2.0/users/me), download by version (GET /2.0/files/ID/content?version=V),
upload preflight (OPTIONS /2.0/files/content, /2.0/files/ID/content), upload of a new file and of a
new version with the SHA1 check (POST /api/2.0/files/content, /api/2.0/files/ID/content), the API's
error bodies (item_name_in_use, trashed, not_found, unauthorized, bad_digest), and the connectivity
ping (GET /ping). State in DATA: codes/CODE (an auth code, holding its user id), tokens/, refresh/,
files/ID/meta.json with the file's versions in files/ID/VERSION.
Setting it up (DATA is the cloud folder under the server's --data):
  python3 stubs/server/cloud.py DATA code CODE [USER]        an auth code for USER (default "user1")
  python3 stubs/server/cloud.py DATA put PATH [ID]           a new file, or a new version of file ID
  python3 stubs/server/cloud.py DATA trash ID                move file ID to the trash"""
import hashlib, json, os, re, sys, uuid
from urllib.parse import parse_qs, urlsplit

DATA = "stub-data/cloud"
JSON = {"Content-Type": "application/json"}


def path(*parts):
    return os.path.join(DATA, *parts)


def reply(status, obj):
    return status, JSON, json.dumps(obj).encode()


def error(status, code, message=None):
    return reply(status, {"type": "error", "status": status, "code": code, "message": message or code})


def load(*parts):
    try:
        with open(path(*parts)) as f:
            return json.load(f)
    except (OSError, ValueError):
        return None


def save(obj, *parts):
    os.makedirs(os.path.dirname(path(*parts)), exist_ok=True)
    with open(path(*parts), "w") as f:
        json.dump(obj, f)


def next_id(name):
    counter = (load("counters.json") or {})
    counter[name] = counter.get(name, 1000) + 1
    save(counter, "counters.json")
    return str(counter[name])


def user_of(request):
    auth = request.headers.get("Authorization") or ""
    token = auth[len("Bearer "):] if auth.startswith("Bearer ") else ""
    return load("tokens", token) if re.fullmatch(r"[0-9a-f]{32}", token) else None


def file_json(meta):
    current = meta["versions"][-1]
    return {"type": "file", "id": meta["id"], "name": meta["name"], "sha1": current["sha1"],
            "size": current["size"], "file_version": {"type": "file_version", "id": current["id"], "sha1": current["sha1"]},
            "parent": {"type": "folder", "id": meta["parent"]}, "lock": None}


def find(file_id):
    """The file's metadata, or the API's error for a missing or trashed file."""
    meta = load("files", file_id, "meta.json") if re.fullmatch(r"\w+", file_id) else None
    if meta is None:
        return None, error(404, "not_found", "Not Found")
    if meta.get("trashed"):
        return None, error(404, "trashed", "Item is trashed")
    return meta, None


def name_in_use(name, parent):
    for file_id in os.listdir(path("files")) if os.path.isdir(path("files")) else []:
        meta = load("files", file_id, "meta.json")
        if meta and not meta.get("trashed") and meta["parent"] == parent and meta["name"] == name:
            return error(409, "item_name_in_use", "Item with the same name already exists")
    return None


def add_version(meta, content):
    version = {"id": next_id("version"), "sha1": hashlib.sha1(content).hexdigest(), "size": len(content)}
    with open(path("files", meta["id"], version["id"]), "wb") as f:
        f.write(content)
    meta["versions"].append(version)
    save(meta, "files", meta["id"], "meta.json")
    return meta


def new_file(name, parent, content):
    meta = {"id": next_id("file"), "name": name, "parent": parent, "trashed": False, "versions": []}
    os.makedirs(path("files", meta["id"]), exist_ok=True)
    return add_version(meta, content)


def new_tokens(user):
    access, refresh = uuid.uuid4().hex, uuid.uuid4().hex
    save({"user": user}, "tokens", access)
    save({"user": user}, "refresh", refresh)
    return reply(200, {"access_token": access, "refresh_token": refresh, "expires_in": 3600, "token_type": "bearer"})


def token(request, match):
    form = {k: v[0] for k, v in parse_qs(request.body.decode()).items()}
    grant = form.get("grant_type")
    if grant == "authorization_code":
        code = form.get("code", "")
        user = load("codes", code) if re.fullmatch(r"[\w-]+", code) else None
        if user is None:
            return reply(400, {"error": "invalid_grant", "error_description": "Auth code doesn't exist or is invalid for the client"})
        return new_tokens(user["user"])
    if grant == "refresh_token":
        refresh = form.get("refresh_token", "")
        user = load("refresh", refresh) if re.fullmatch(r"[0-9a-f]{32}", refresh) else None
        if user is None:
            return reply(400, {"error": "invalid_grant", "error_description": "Invalid refresh token"})
        os.remove(path("refresh", refresh))
        return new_tokens(user["user"])
    return reply(400, {"error": "unsupported_grant_type"})


def authorized(handler):
    def check(request, match):
        user = user_of(request)
        if user is None:
            return error(401, "unauthorized", "Unauthorized")
        request.user = user["user"]
        return handler(request, match)
    return check


@authorized
def file_info(request, match):
    meta, failure = find(match.group(1))
    return failure or reply(200, file_json(meta))


@authorized
def current_user(request, match):
    return reply(200, {"type": "user", "id": request.user, "name": request.user, "login": request.user + "@example.invalid", "enterprise": None})


@authorized
def download(request, match):
    meta, failure = find(match.group(1))
    if failure:
        return failure
    version = (parse_qs(urlsplit(request.path).query).get("version") or [meta["versions"][-1]["id"]])[0]
    if version not in [v["id"] for v in meta["versions"]]:
        return error(404, "not_found", "Version not found")
    with open(path("files", meta["id"], version), "rb") as f:
        return 200, {"Content-Type": "application/octet-stream"}, f.read()


@authorized
def preflight_new_file(request, match):
    attributes = json.loads(request.body or b"{}")
    failure = name_in_use(attributes.get("name"), (attributes.get("parent") or {}).get("id"))
    return failure or reply(200, {"upload_url": "/api/2.0/files/content", "upload_token": None})


@authorized
def preflight_new_version(request, match):
    meta, failure = find(match.group(1))
    return failure or reply(200, {"upload_url": "/api/2.0/files/%s/content" % meta["id"], "upload_token": None})


def multipart(request):
    """The attributes JSON and the file bytes of an upload body."""
    boundary = re.search(r"boundary=(\S+)", request.headers.get("Content-Type", "")).group(1).encode()
    attributes, content = {}, b""
    for part in request.body.split(b"--" + boundary)[1:-1]:
        head, _, data = part[2:].partition(b"\r\n\r\n")
        data = data[:-2]
        if b'name="attributes"' in head:
            attributes = json.loads(data)
        elif b'name="file"' in head:
            content = data
    return attributes, content


def checked(request, content):
    digest = request.headers.get("Content-MD5")
    if digest and digest.lower() != hashlib.sha1(content).hexdigest():
        return error(400, "bad_digest", "The specified content digest does not match the file")
    return None


@authorized
def upload_new_file(request, match):
    attributes, content = multipart(request)
    parent = (attributes.get("parent") or {}).get("id")
    failure = checked(request, content) or name_in_use(attributes.get("name"), parent)
    if failure:
        return failure
    return reply(201, {"total_count": 1, "entries": [file_json(new_file(attributes["name"], parent, content))]})


@authorized
def upload_new_version(request, match):
    meta, failure = find(match.group(1))
    if failure:
        return failure
    attributes, content = multipart(request)
    failure = checked(request, content)
    if failure:
        return failure
    if attributes.get("name") and attributes["name"] != meta["name"]:
        failure = name_in_use(attributes["name"], meta["parent"])
        if failure:
            return failure
        meta["name"] = attributes["name"]
    return reply(201, {"total_count": 1, "entries": [file_json(add_version(meta, content))]})


def ping(request, match):
    return 200, {"Content-Type": "text/plain"}, b"pong"


ROUTES = [
    ("POST", r"/oauth2/token", token),
    ("GET", r"/2\.0/files/(\w+)", file_info),
    ("GET", r"/2\.0/users/me", current_user),
    ("GET", r"/2\.0/files/(\w+)/content", download),
    ("OPTIONS", r"/2\.0/files/content", preflight_new_file),
    ("OPTIONS", r"/2\.0/files/(\w+)/content", preflight_new_version),
    ("POST", r"/api/2\.0/files/content", upload_new_file),
    ("POST", r"/api/2\.0/files/(\w+)/content", upload_new_version),
    ("GET", r"/ping", ping),
]


def main(args):
    global DATA
    DATA, command = args[0], args[1]
    if command == "code":
        save({"user": args[3] if len(args) > 3 else "user1"}, "codes", args[2])
    elif command == "put":
        with open(args[2], "rb") as f:
            content = f.read()
        if len(args) > 3:
            meta, failure = find(args[3])
            meta = add_version(meta, content) if meta else sys.exit(failure[2].decode())
        else:
            meta = new_file(os.path.basename(args[2]), "0", content)
        print(json.dumps(file_json(meta)))
    elif command == "trash":
        meta, failure = find(args[2])
        meta["trashed"] = True
        save(meta, "files", meta["id"], "meta.json")


if __name__ == "__main__":
    main(sys.argv[1:])
