"""Click stand-in: a small replacement for the ClickSoftware REST server the Click reports talk to.

GET  /click/token     (Basic userClick:passwordClick) asks the S3 server (moto, AWS_ENDPOINT_URL_S3) for temporary
                      credentials through STS GetSessionToken and answers {Bucket, AccessKeyId, SecretAccessKey, Token,
                      AWSRegion}, as Click hands them out.
POST /click/servicio  service confirmations, POST /click/archivo  file confirmations: each body is recorded (with the
                      path and the Authorization header) in a JSON-lines file and answered with a gzip body, as Click does.
GET  /click/recibidos the recorded confirmations, as a JSON array.
Usage: click_server.py PORT RECORD_FILE USER PASSWORD BUCKET REGION
"""
import base64, gzip, json, os, sys, urllib.parse, urllib.request, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, RECORD, USER, PASSWORD, BUCKET, REGION = sys.argv[1:7]
S3 = os.environ["AWS_ENDPOINT_URL_S3"]


def temporary_credentials():
    body = urllib.parse.urlencode({"Action": "GetSessionToken", "Version": "2011-06-15", "DurationSeconds": "900"}).encode()
    answer = urllib.request.urlopen(urllib.request.Request(S3 + "/", data=body, headers={
        "Content-Type": "application/x-www-form-urlencoded",
        "Authorization": "AWS4-HMAC-SHA256 Credential=click/20200101/%s/sts/aws4_request, SignedHeaders=host, Signature=0" % REGION})).read()
    creds = next(e for e in ET.fromstring(answer).iter() if e.tag.endswith("Credentials"))
    value = {c.tag.split("}")[-1]: c.text for c in creds}
    return {"Bucket": BUCKET, "AccessKeyId": value["AccessKeyId"], "SecretAccessKey": value["SecretAccessKey"],
            "Token": value["SessionToken"], "AWSRegion": REGION}


class Handler(BaseHTTPRequestHandler):
    def _send(self, code, data, gz=False):
        body = data.encode()
        if gz:
            body = gzip.compress(body)
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        if gz:
            self.send_header("Content-Encoding", "gzip")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def _authorized(self):
        expected = "Basic " + base64.b64encode(("%s:%s" % (USER, PASSWORD)).encode("latin-1")).decode()
        return self.headers.get("Authorization") == expected

    def do_GET(self):
        if self.path == "/click/token":
            if not self._authorized():
                return self._send(401, '{"Message":"Authorization has been denied"}')
            return self._send(200, json.dumps(temporary_credentials()))
        if self.path == "/click/recibidos":
            rows = []
            if os.path.exists(RECORD):
                with open(RECORD) as f:
                    rows = [json.loads(line) for line in f if line.strip()]
            return self._send(200, json.dumps(rows))
        self._send(404, "{}")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if self.path not in ("/click/servicio", "/click/archivo"):
            return self._send(404, "{}")
        if not self._authorized():
            return self._send(401, '{"Message":"Authorization has been denied"}')
        with open(RECORD, "a") as f:
            f.write(json.dumps({"ruta": self.path, "cuerpo": json.loads(body)}) + "\n")
        self._send(200, json.dumps({"Result": "OK"}), gz=True)

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", int(PORT)), Handler).serve_forever()
