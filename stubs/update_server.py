#!/usr/bin/env python3
"""Stand-in for the update and description server that TorvoLix talks to.

GET /NAME answers the file NAME from the first of the folders given on the command line that
has it (by default this folder, which keeps manifest.json, then the shipped
src/TorvoLix/GameData). POST /descriptions records the submitted description: it is appended to
descriptions_received.jsonl beside this file, printed, and answered with 200.

    python3 stubs/update_server.py [--port 8765] [FOLDER ...]
"""
import argparse
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
RECEIVED = os.path.join(HERE, "descriptions_received.jsonl")


def make_handler(folders):
    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            name = os.path.basename(self.path.split("?")[0])
            for folder in folders:
                path = os.path.join(folder, name)
                if name and os.path.isfile(path):
                    with open(path, "rb") as f:
                        body = f.read()
                    self.send_response(200)
                    self.send_header("Content-Type", "application/json")
                    self.send_header("Content-Length", str(len(body)))
                    self.end_headers()
                    self.wfile.write(body)
                    return
            self.send_error(404)

        def do_POST(self):
            if self.path.rstrip("/") != "/descriptions":
                self.send_error(404)
                return
            body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
            with open(RECEIVED, "a", encoding="utf-8") as f:
                f.write(body.replace("\n", " ") + "\n")
            print("description received:", body, flush=True)
            self.send_response(200)
            self.send_header("Content-Length", "0")
            self.end_headers()

    return Handler


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("folders", nargs="*",
                        default=[HERE, os.path.join(HERE, "..", "src", "TorvoLix", "GameData")])
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(args.folders))
    print(f"serving on http://localhost:{args.port}/ from {', '.join(args.folders)}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
