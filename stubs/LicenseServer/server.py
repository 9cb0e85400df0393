#!/usr/bin/env python3
"""Stand-in for the add-in's licence server (not the real one): it refuses everything.

Start: python3 stubs/LicenseServer/server.py PORT   (binds 127.0.0.1 only)
Point the add-in at it with the DRAWAUTO_SERVER command: http://127.0.0.1:PORT (a base path
after the port, e.g. http://127.0.0.1:PORT/drawauto, is allowed)

Requests (as LicenseManager sends them), answered as UTF-8 key=value lines:
  GET  /license/status?machine=ID&uses=N               -> state=NotActivated
  POST /license/activate     machine, key               -> state=NotActivated, attempts left
  POST /license/transaction  machine, code, name, contact, order -> the same
Every other request (MainForm's payment poll among them) is answered: status=unpaid.
Failed activations are counted per machine id (at most MAX_ATTEMPTS) while the server runs.
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

import updates

MAX_ATTEMPTS = 5
failed = {}  # machine id -> refused activations


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.handle_request({})

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8", "replace")
        self.handle_request(parse_qs(body))

    def handle_request(self, form):
        if updates.handle(self):
            return
        url = urlsplit(self.path)
        values = {k: v[0] for k, v in parse_qs(url.query).items()}
        values.update({k: v[0] for k, v in form.items()})
        machine = values.get("machine", "").strip().upper()
        path = url.path[url.path.find("/license/"):]  # below any base path of the address
        if path == "/license/status" and machine:
            self.answer(state="NotActivated", machine=machine,
                        message="Máy này chưa được kích hoạt bản quyền.")
        elif path in ("/license/activate", "/license/transaction") and machine:
            self.activate(machine, values)
        else:
            self.answer(status="unpaid")

    def activate(self, machine, values):
        used = failed.get(machine, 0)
        if used >= MAX_ATTEMPTS:
            message = "Đã hết số lần thử kích hoạt cho máy này."
        elif given(values, "key") or given(values, "code"):
            used += 1
            failed[machine] = used
            message = ("Mã kích hoạt không hợp lệ." if "key" in values
                       else "Không tìm thấy giao dịch cho đơn hàng này.")
        else:
            message = "Thiếu mã kích hoạt."
        self.answer(state="NotActivated", machine=machine, message=message,
                    attempts=str(MAX_ATTEMPTS - used))

    def answer(self, **values):
        data = "".join("%s=%s\n" % kv for kv in values.items()).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def given(values, name):
    return bool(values.get(name, "").strip())


if __name__ == "__main__":
    port = int(sys.argv[1])
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("licence server stand-in on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
