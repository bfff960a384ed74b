#!/usr/bin/env python3
"""Stand-in for a CrossLang package server, which can't be had here.

Usage: package_server.py PORT DATA_DIR. Listens on 127.0.0.1 and keeps the packages it is sent in
DATA_DIR/NAME/VERSION.crvm, with VERSION.json beside each (upload time and account). It answers
what CrossLang DevStudio and the `crosslang` stand-in ask:
  GET  /api/v1/search?q=&type=&offset=&limit=   newest version of each package; offset counts pages
  GET  /api/v1/versions?name=                    every version of a package, newest first
  GET  /api/v1/package_icon.png?name=&version=   the package's icon, else a blank PNG
  GET  /api/v1/download?name=&version=           the package file
  POST /api/v1/upload                            body: a package file; header X-Account-Name
"""
import json
import os
import struct
import sys
import time
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

sys.path.insert(0, os.path.dirname(os.path.realpath(__file__)))
import crvm  # noqa: E402

DATA = sys.argv[2] if len(sys.argv) > 2 else "server-data"


def blank_png(size=64):
    chunk = lambda kind, body: struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body))
    rows = b"".join(b"\0" + b"\0\0\0\0" * size for _ in range(size))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


def versions(name):
    """(version tuple, package path, metadata) of a package, newest first."""
    folder = os.path.join(DATA, os.path.basename(name))
    found = []
    if os.path.isdir(folder):
        for f in os.listdir(folder):
            if f.endswith(".crvm"):
                with open(os.path.join(folder, f[:-5] + ".json")) as meta:
                    found.append((crvm.parse_version(f[:-5]), os.path.join(folder, f), json.load(meta)))
    return sorted(found, reverse=True)


class Handler(BaseHTTPRequestHandler):
    def send(self, body, content_type="application/json", status=200):
        if not isinstance(body, bytes):
            body = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def find(self, query):
        name, version = query.get("name", [""])[0], crvm.parse_version(query.get("version", [""])[0])
        return next((v for v in versions(name) if v[0] == version), None)

    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        if url.path == "/api/v1/search":
            text = query.get("q", [""])[0].lower()
            types = [t for t in query.get("type", [""])[0].split(",") if t]
            limit, offset = int(query.get("limit", ["20"])[0]), int(query.get("offset", ["0"])[0])
            packages = []
            for name in sorted(os.listdir(DATA)) if os.path.isdir(DATA) else []:
                newest = versions(name)
                if not newest or text not in name.lower():
                    continue
                version, path, meta = newest[0]
                info = crvm.read_package(path)["info"]
                if types and info.get("type") not in types:
                    continue
                packages.append({"packageName": name, "version": crvm.version_text(version), "license": info.get("license") or "",
                                 "type": info.get("type") or "", "uploadTime": meta["uploadTime"],
                                 "accountName": meta["accountName"], "description": info.get("description") or ""})
            self.send({"packages": packages[offset * limit:(offset + 1) * limit]})
        elif url.path == "/api/v1/versions":
            found = versions(query.get("name", [""])[0])
            self.send({"success": bool(found), "versions": [{"version": crvm.version_text(v), "uploadTime": m["uploadTime"]} for v, _, m in found]})
        elif url.path == "/api/v1/package_icon.png":
            found = self.find(query)
            icon = crvm.read_package(found[1])["icon"] if found else None
            self.send(icon or blank_png(), "image/png")
        elif url.path == "/api/v1/download" and (found := self.find(query)):
            with open(found[1], "rb") as f:
                self.send(f.read(), "application/octet-stream")
        else:
            self.send({"success": False}, status=404)

    def do_POST(self):
        if urlparse(self.path).path != "/api/v1/upload":
            return self.send({"success": False}, status=404)
        data = self.rfile.read(int(self.headers.get("Content-Length", "0")))
        upload = os.path.join(DATA, "upload-%d.tmp" % os.getpid())
        os.makedirs(DATA, exist_ok=True)
        with open(upload, "wb") as f:
            f.write(data)
        try:
            pkg = crvm.read_package(upload)
        except (ValueError, IndexError, struct.error):
            os.remove(upload)
            return self.send({"success": False, "error": "not a package"}, status=400)
        version = crvm.version_text(pkg["version"])
        folder = os.path.join(DATA, os.path.basename(pkg["name"]))
        os.makedirs(folder, exist_ok=True)
        with open(os.path.join(folder, version + ".json"), "w") as f:
            json.dump({"uploadTime": int(time.time()), "accountName": self.headers.get("X-Account-Name", "")}, f)
        os.replace(upload, os.path.join(folder, version + ".crvm"))
        self.send({"success": True, "packageName": pkg["name"], "version": version})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
