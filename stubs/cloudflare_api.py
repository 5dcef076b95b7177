#!/usr/bin/env python3
"""Stand-in for the Cloudflare API (client/v4): the calls ghs makes, on zones, DNS records and tunnels
held in memory. python3 stubs/cloudflare_api.py --port P (0: any) --token T --zone NAME [--zone NAME]"""
import argparse, http.server, json, urllib.parse, uuid

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--token", required=True)
parser.add_argument("--zone", action="append", required=True)
options = parser.parse_args()
account = uuid.uuid4().hex
zones = {uuid.uuid4().hex: name for name in options.zone}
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
        if self.headers.get("Authorization") != "Bearer " + options.token:
            return self.reply(None, "Invalid API Token", 403)
        url = urllib.parse.urlsplit(self.path)
        path = url.path.split("/client/v4/")[-1].split("/")
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or "null")
        route = (self.command, len(path))
        if path == ["user", "tokens", "verify"]:
            return self.reply({"status": "active"})
        if path == ["zones"]:
            return self.reply([{"id": i, "name": n, "account": {"id": account}} for i, n in zones.items()])
        if path[0] == "zones" and path[1] in zones and path[2:3] == ["dns_records"]:
            if route == ("GET", 3):
                name = urllib.parse.parse_qs(url.query)["name"][0]
                return self.reply([r for r in records.values() if (r["zone_id"], r["name"]) == (path[1], name)])
            if route == ("POST", 3):
                path.append(uuid.uuid4().hex)
            elif path[3:] == [] or path[3] not in records:
                return self.reply(None, "No such DNS record", 404)
            if route == ("DELETE", 4):
                return self.reply(records.pop(path[3]))
            records[path[3]] = dict(body, zone_id=path[1], id=path[3])
            return self.reply(records[path[3]])
        if path[:3] == ["accounts", account, "cfd_tunnel"]:
            if route == ("POST", 3):
                tunnels[str(uuid.uuid4())] = body["name"]
                return self.reply({"id": list(tunnels)[-1]})
            if route == ("DELETE", 4) and path[3] in tunnels:
                return self.reply({"id": path[3], "name": tunnels.pop(path[3])})
        self.reply(None, "No route", 404)

    do_GET = do_POST = do_PUT = do_DELETE = call

    def log_message(self, *_):
        pass


server = http.server.ThreadingHTTPServer(("127.0.0.1", options.port), Api)
print("Listening on http://127.0.0.1:%d/client/v4/" % server.server_port, flush=True)
server.serve_forever()
