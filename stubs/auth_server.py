#!/usr/bin/env python3
"""Stand-in for the sign-in service that AuthApiClient talks to; the real service is not part of
this repository. It is no licence server and grants nothing but what the client asks for.

    python3 stubs/auth_server.py PORT [DATA_DIR]

Listens on 127.0.0.1:PORT and answers JSON POSTs:
  /api/auth/send-code           makes a 6-digit code, prints it and appends "email code" to
                                DATA_DIR/auth_codes.txt
  /api/auth/verify              checks the code, returns the user and a session token; after 5 wrong
                                codes the code is dropped and the answer is 429 with Retry-After
  /api/auth/validate-session    checks the token against the user name
  /api/feedback                 appends the request to DATA_DIR/submissions.jsonl
  /api/custom-software-requests appends the request to DATA_DIR/submissions.jsonl
DATA_DIR is this script's folder unless given. Users, codes and tokens live in memory only.
"""
import json
import os
import secrets
import sys
import uuid
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1])
DATA_DIR = sys.argv[2] if len(sys.argv) > 2 else os.path.dirname(os.path.abspath(__file__))
COOLDOWN_SECONDS = 60
MAX_WRONG_CODES = 5

codes = {}   # e-mail -> last code sent
wrong = {}   # e-mail -> wrong codes since it was sent
users = {}   # e-mail -> user
tokens = {}  # session token -> e-mail


def now():
    return datetime.now(timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")


def append(file_name, line):
    with open(os.path.join(DATA_DIR, file_name), "a", encoding="utf-8") as f:
        f.write(line + "\n")


def send_code(body):
    email = body["email"].strip().lower()
    code = f"{secrets.randbelow(10 ** 6):06d}"
    codes[email], wrong[email] = code, 0
    print(f"code for {email}: {code}", flush=True)
    append("auth_codes.txt", f"{email} {code}")
    # The client reads alreadyRegistered as "this e-mail is newly registered at the service".
    return 200, {"success": True, "message": f"A code was sent to {email}.",
                 "cooldownSecondsRemaining": COOLDOWN_SECONDS, "alreadyRegistered": email not in users}, {}


def verify(body):
    email = body["email"].strip().lower()
    if email not in codes or codes[email] != body["code"].strip():
        wrong[email] = wrong.get(email, 0) + 1
        if wrong[email] >= MAX_WRONG_CODES:
            codes.pop(email, None)
            return 429, {"success": False, "message": "Too many wrong codes. Request a new code."}, \
                {"Retry-After": str(COOLDOWN_SECONDS)}
        return 200, {"success": False, "message": "The code is wrong or was not sent."}, {}
    del codes[email]
    user = users.get(email) or {"id": uuid.uuid4().hex, "email": body["email"].strip(),
                                "createdAtUtc": now(), "verifiedAtUtc": now()}
    user.update(name=body["name"].strip(), company=body["company"].strip(), verified=True,
                lastLoginAtUtc=now(), toolServerLoginAtUtc=now(),
                authorizedToolVersion=body.get("toolVersion", ""))
    users[email] = user
    token = secrets.token_hex(24)
    tokens[token] = email
    return 200, {"success": True, "message": f"Signed in as {user['name']}.", "user": user,
                 "sessionToken": token}, {}


def validate_session(body):
    user = users.get(tokens.get(body["sessionToken"], ""))
    if user is None or user["name"] != body["userName"]:
        return 200, {"success": False, "message": "The session has expired. Sign in again."}, {}
    return 200, {"success": True, "message": "The session is valid.", "user": user}, {}


def store(kind):
    def handle(body):
        append("submissions.jsonl", json.dumps({"kind": kind, "receivedAtUtc": now(), **body}))
        return 200, {"success": True, "message": f"Your {kind} was received."}, {}
    return handle


ROUTES = {
    "/api/auth/send-code": send_code,
    "/api/auth/verify": verify,
    "/api/auth/validate-session": validate_session,
    "/api/feedback": store("feedback"),
    "/api/custom-software-requests": store("custom software request"),
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        route = ROUTES.get(self.path)
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
            status, answer, headers = route(body) if route else \
                (404, {"success": False, "message": f"Unknown route {self.path}."}, {})
        except (KeyError, ValueError, TypeError, AttributeError):
            status, answer, headers = 400, {"success": False, "message": "Malformed request."}, {}
        data = json.dumps(answer).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        # Without it, HttpClient may reuse the connection this HTTP/1.0 server has closed.
        self.send_header("Connection", "close")
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers.items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    print(f"sign-in stand-in on http://127.0.0.1:{PORT}, data in {DATA_DIR}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
