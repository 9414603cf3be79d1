#!/usr/bin/env python3
"""Stand-in for the two outside servers that GalriDex reports alarms to, on 127.0.0.1:
the MES (POST <base>/api/cmd/, FUNC_ID "ALM_ET") and the ATE information system
(POST /api/Monitor/AteReportWarn/). It keeps the alarms it is sent, and appends each
request that it accepts, as one JSON line, to the record file.

usage: servers.py PORT RECORD_FILE
"""
import json
import sys
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from threading import Lock

lock = Lock()
mes_alarms = {}     # (EQP_ID, ALMCODE) -> data of the alarm that is set
open_warnings = {}  # Uuid -> the open warning


def now():
    return datetime.now().strftime("%Y-%m-%d %H:%M:%S")


def mes_alarm(body):
    data = body.get("data") or {}
    if body.get("FUNC_ID") != "ALM_ET":
        return False, "E0002", "unknown FUNC_ID %s" % body.get("FUNC_ID"), None
    if not body.get("EQP_ID") or not data.get("EQP_ID"):
        return False, "E0003", "EQP_ID is empty", None
    key = (data["EQP_ID"], data.get("ALMCODE"))
    if data.get("ALCD") == "0":
        mes_alarms.pop(key, None)
    else:
        mes_alarms[key] = data
    return True, "0000", "", data


def report_warn(body):
    warn = body.get("Content") or {}
    uuid = warn.get("Uuid") or ""
    if not warn.get("EquipNumber"):
        return False, "1001", "EquipNumber is empty", None
    if warn.get("State") == "closed":
        if uuid not in open_warnings:
            return False, "1002", "no open warning %s" % uuid, None
        del open_warnings[uuid]
    else:
        open_warnings[uuid] = warn
    return True, "0000", "", uuid


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        try:
            body = json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            body = {}
        if self.path.endswith("/api/cmd/"):
            handle, answer = mes_alarm, {"ServerIP": self.server.server_address[0], "DataTime": now()}
        elif self.path.rstrip("/") == "/api/Monitor/AteReportWarn":
            handle, answer = report_warn, {"DTime": now(), "From": "AteInfoSystem"}
        else:
            self.send_error(404)
            return
        with lock:
            ok, code, msg, content = handle(body)
            if ok:
                with open(self.server.record, "a", encoding="utf-8") as f:
                    f.write(json.dumps({"path": self.path, "body": body}, ensure_ascii=False) + "\n")
        answer.update(ExecSucc=ok, RespCode=code, RespMsg=msg, Content=content)
        data = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.record = sys.argv[2]
    server.serve_forever()
