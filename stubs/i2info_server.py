#!/usr/bin/env python3
"""Stand-in for the config server (i2info), not the real one. On 127.0.0.1, port argv[1]
(8765 by default, the port that i2info.properties' urls name):
- GET .../I2Info.ashx?device=S (any case) answers <result><NAME value=".."/>...</result>,
  one element for each NAME=value line of i2info.properties beside it; another device: 404;
- GET of the zips that clienturl and updaterurl name answers them, made from the stand-in
  program bin/StandIn.exe: the client's holds <clientname>.exe, the updater's obdeTor.exe;
  under /cut/ the same zips, cut off midway."""
import io, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))


def settings():
    with open(os.path.join(HERE, "i2info.properties")) as f:
        return [line.strip().split("=", 1) for line in f if "=" in line]


def zipped(name):
    out = io.BytesIO()
    with zipfile.ZipFile(out, "w", zipfile.ZIP_DEFLATED) as z:
        z.write(os.path.join(HERE, "bin", "StandIn.exe"), name)
    return out.getvalue()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url, conf = urlsplit(self.path), settings()
        values = dict(conf)
        zips = {values["clienturl"].split("/")[-1]: values["clientname"] + ".exe",
                values["updaterurl"].split("/")[-1]: "obdeTor.exe"}
        name = url.path.split("/")[-1]
        if name.lower() == "i2info.ashx" and parse_qs(url.query).get("device") == ["S"]:
            body = "<result>%s</result>" % "".join("<%s value=%s/>" % (k, quoteattr(v)) for k, v in conf)
            body, kind = body.encode(), "text/xml"
        elif name in zips and url.path.startswith("/cut/"):
            self.send_response(200)
            self.send_header("Transfer-Encoding", "chunked")
            self.end_headers()
            return self.wfile.write(b"ffff\r\n" + zipped(zips[name])[:100])
        elif name in zips:
            body, kind = zipped(zips[name]), "application/zip"
        else:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Handler).serve_forever()
