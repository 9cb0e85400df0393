"""Stand-in for the update service of the licence server (imported by server.py).

GET [base path]/update?version=V answers the add-in's update check with key=value lines (latest,
expiry, exempt, blocked, one url line per mirror) read from the data file updates.json beside this
file, or from the file named by the environment variable DRAWAUTO_UPDATES. The download file is
served at the path of every listed url that points at this server; a listed url elsewhere (port 9
of 127.0.0.1, where nothing listens) stands for a mirror that is down.
"""
import datetime
import json
import os
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))
REPO = os.path.dirname(os.path.dirname(HERE))


def _send(handler, body, content_type):
    handler.send_response(200)
    handler.send_header("Content-Type", content_type)
    handler.send_header("Content-Length", str(len(body)))
    handler.end_headers()
    handler.wfile.write(body)


def handle(handler):
    """Answers the update request or the download; returns False for any other request."""
    if handler.command != "GET":
        return False
    with open(os.environ.get("DRAWAUTO_UPDATES") or os.path.join(HERE, "updates.json"), encoding="utf-8") as f:
        data = json.load(f)
    server = "http://" + handler.headers.get("Host", "127.0.0.1:%d" % handler.server.server_address[1])
    urls = [u.replace("{server}", server) for u in data["urls"]]
    path = urlparse(handler.path)
    if path.path.endswith("/update"):  # below any base path of the address
        version = parse_qs(path.query).get("version", [""])[0]
        exempt = version == data["latest"] or version in data["exempt"]
        lines = ["latest=" + data["latest"], "exempt=%d" % exempt]
        blocked = False
        if version in data["expiry"]:
            # A version may run until the end of the day the data file gives.
            until = datetime.datetime.combine(datetime.date.fromisoformat(data["expiry"][version]), datetime.time(23, 59, 59))
            lines.append("expiry=" + until.isoformat())
            blocked = not exempt and datetime.datetime.now() > until
        lines.append("blocked=%d" % blocked)
        lines += ["url=" + u for u in urls]
        _send(handler, ("\n".join(lines) + "\n").encode("utf-8"), "text/plain; charset=utf-8")
        return True
    if any(u.startswith(server + "/") and urlparse(u).path == path.path for u in urls):
        with open(os.path.join(REPO, data["file"]), "rb") as f:
            _send(handler, f.read(), "application/octet-stream")
        return True
    return False
