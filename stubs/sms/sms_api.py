#!/usr/bin/python3
"""Stand-in for the SMS web API that the service posts to (POST .../en/api/sendSms, JSON answers).

The service keeps its address; start this server and point the service's http_proxy at it:
    /usr/bin/python3 stubs/sms/sms_api.py --port 8089 --log /tmp/sms.jsonl
    http_proxy=http://127.0.0.1:8089 ... mono-service ... AldaroService.exe
It checks the form fields the service sends, records each accepted message as one JSON line in
the log file, and answers with a result, or with an error when a field (such as api_key) is empty.
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl

FIELDS = ["format", "api_key", "phone", "sender", "text"]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # answers "Expect: 100-continue" at once

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        if not self.path.endswith("/en/api/sendSms"):
            return self.answer(404, {"error": "unknown method", "code": "unknown_method"})
        form = dict(parse_qsl(body, keep_blank_values=True))
        missing = [name for name in FIELDS if not form.get(name)]
        if missing:
            return self.answer(200, {"error": "empty or missing " + ", ".join(missing), "code": "invalid_arg"})
        if form["format"] != "json":
            return self.answer(200, {"error": "unsupported format", "code": "invalid_arg"})
        with open(self.server.log, "a", encoding="utf-8") as log:
            log.write(json.dumps(form, ensure_ascii=False) + "\n")
            self.server.count += 1
            sms_id = self.server.count
        self.answer(200, {"result": {"sms_id": str(sms_id), "phone": form["phone"]}})

    def answer(self, status, obj):
        data = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=8089)
    parser.add_argument("--log", required=True, help="file that receives one JSON line per message")
    args = parser.parse_args()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    server.log = args.log
    server.count = 0
    server.serve_forever()


if __name__ == "__main__":
    main()
