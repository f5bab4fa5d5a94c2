#!/bin/bash
# Start script for trying the program here: builds it, starts the sign-in stand-in server
# (stubs/auth_server.py) on 127.0.0.1, points the settings file at it and starts the program under
# Mono (under Xvfb when there is no display). The port is AUTH_PORT, 8765 by default.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${AUTH_PORT:-8765}"
dotnet build PrivoTro.csproj -o out
python3 stubs/auth_server.py "$port" &
server=$!
trap 'kill $server' EXIT
python3 - "$port" <<'PY'
import json, os, sys
base = os.environ.get('XDG_DATA_HOME') or os.path.expanduser('~/.local/share')
path = os.path.join(base, 'PrivoTro', 'settings.json')
os.makedirs(os.path.dirname(path), exist_ok=True)
settings = json.load(open(path)) if os.path.exists(path) else {}
settings.setdefault('Service', {})['ServiceBaseUrl'] = 'http://127.0.0.1:' + sys.argv[1]
with open(path, 'w') as f:
    json.dump(settings, f, indent=2)
PY
if [ -n "${DISPLAY:-}" ]; then
    mono out/PrivoTro.exe
else
    xvfb-run -a -s "-screen 0 1920x1080x24" mono out/PrivoTro.exe
fi
