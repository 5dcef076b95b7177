#!/usr/bin/env python3
"""Stand-in for the Cloudflare API (client/v4): the calls ghs makes, on data held in memory.
python3 stubs/cloudflare_api.py --port P (0: any) --token T --zone NAME [--zone NAME]"""
import http.server, json, sys, urllib.parse, uuid

options = {}
for name, value in zip(sys.argv[1::2], sys.argv[2::2]):
    options.setdefault(name, []).append(value)
account = uuid.uuid4().hex
zones = {uuid.uuid4().hex: name for name in options["--zone"]}
records, tunnels = {}, {}


class Api(http.server.BaseHTTPRequestHandler):
    def reply(self, result, error=None, status=200):
        data = json.dumps({"success": not error, "errors": [{"message": error}] if error else [], "result": result}).encode()
        self.send_response(status)
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(data)

    def call(self):
        if self.headers.get("Authorization") != "Bearer " + options["--token"][0]:
            return self.reply(None, "Invalid API Token", 403)
        url = urllib.parse.urlsplit(self.path)
        path = url.path.split("/client/v4/")[-1].split("/")
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or "null")
        zone, kind, key = (path + [None, None, None])[1:4]
        if path == ["user", "tokens", "verify"]:
            return self.reply({"status": "active"})
        if path == ["zones"]:
            return self.reply([{"id": i, "name": n, "account": {"id": account}} for i, n in zones.items()])
        if zone in zones and kind == "dns_records" and self.command == "GET":
            name = urllib.parse.parse_qs(url.query)["name"][0]
            return self.reply([r for r in records.values() if (r["zone_id"], r["name"]) == (zone, name)])
        if zone in zones and kind == "dns_records" and (self.command == "POST" or key in records):
            key = key or uuid.uuid4().hex
            if self.command == "DELETE":
                return self.reply(records.pop(key))
            records[key] = dict(body, zone_id=zone, id=key)
            return self.reply(records[key])
        if zone == account and kind == "cfd_tunnel" and (self.command == "POST" or key in tunnels):
            if self.command == "DELETE":
                return self.reply({"id": key, "name": tunnels.pop(key)})
            key = str(uuid.uuid4())
            tunnels[key] = body["name"]
            return self.reply({"id": key})
        self.reply(None, "No route", 404)

    do_GET = do_POST = do_PUT = do_DELETE = call


server = http.server.ThreadingHTTPServer(("127.0.0.1", int(options["--port"][0])), Api)
print("Listening on http://127.0.0.1:%d/client/v4/" % server.server_port, flush=True)
server.serve_forever()
