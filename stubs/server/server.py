#!/usr/bin/env python3
"""Stand-in for the school's server, on 127.0.0.1 (Python standard library only).

  /upload, /upload_old  store each record (record.json = its jsonStr, plus the files) in a folder
                        of --store and answer OK; NO1@<reason> when jsonStr is missing or no JSON
                        or a file named in fileNames was not sent; NO2@<reason> when a record with
                        the same barCode, pupilno and pagenum is already stored (records without
                        pupilno are not compared).
  /version              compares the posted {"version"} with --latest and answers
                        {"status":0,"data":{"updatetrategy":..,"appURL":..}}.
  /download/<name>      serves the file given by --download, under its own name.

usage: server.py PORT [--store DIR] [--latest V] [--strategy N] [--download FILE]
"""
import argparse, email.parser, email.policy, json, os, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

lock = threading.Lock()


def version_key(v):
    try:
        return tuple(int(p) for p in v.split('.'))
    except ValueError:
        return None


def parse_form(content_type, body):
    msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
        b'Content-Type: ' + content_type.encode() + b'\r\n\r\n' + body)
    values, files = {}, {}
    for part in msg.iter_parts() if msg.is_multipart() else []:
        name = part.get_param('name', header='content-disposition')
        if part.get_filename() is not None:
            files[name] = part.get_payload(decode=True)
        else:
            values[name] = part.get_payload(decode=True).decode('utf-8')
    return values, files


def store_record(root, route, values, files):
    if 'jsonStr' not in values:
        return 'NO1@no jsonStr'
    try:
        record = json.loads(values['jsonStr'])
        names = record.get('fileNames') or []
    except (ValueError, AttributeError):
        return 'NO1@jsonStr is no JSON'
    missing = [n for n in names if n not in files]
    if missing:
        return 'NO1@file not sent: ' + ','.join(missing)
    key = (record.get('barCode'), record.get('pupilno'), record.get('pagenum'))
    with lock:
        os.makedirs(root, exist_ok=True)
        for folder in sorted(os.listdir(root)):
            with open(os.path.join(root, folder, 'record.json'), encoding='utf-8') as f:
                old = json.load(f)
            if key[1] and (old.get('barCode'), old.get('pupilno'), old.get('pagenum')) == key:
                return 'NO2@already uploaded: ' + str(key[1])
        folder = os.path.join(root, '%05d_%s' % (len(os.listdir(root)), route))
        os.makedirs(folder)
        with open(os.path.join(folder, 'record.json'), 'w', encoding='utf-8') as f:
            f.write(values['jsonStr'])
        for name, data in files.items():
            with open(os.path.join(folder, os.path.basename(name)), 'wb') as f:
                f.write(data)
    return 'OK'


class Handler(BaseHTTPRequestHandler):
    def answer(self, data, ctype='text/plain; charset=utf-8'):
        self.send_response(200)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        route = self.path.strip('/')
        if route in ('upload', 'upload_old'):
            values, files = parse_form(self.headers.get('Content-Type', ''), body)
            self.answer(store_record(args.store, route, values, files).encode('utf-8'))
        elif route == 'version':
            try:
                posted = json.loads(body.decode('utf-8')).get('version', '')
            except ValueError:
                posted = ''
            a, b = version_key(posted), version_key(args.latest)
            newer = (b > a) if a is not None and b is not None else posted != args.latest
            host = '127.0.0.1:%d' % args.port
            url = 'http://%s/download/%s' % (host, os.path.basename(args.download or 'setup.exe'))
            data = {'updatetrategy': args.strategy, 'appURL': url} if newer \
                else {'updatetrategy': 0, 'appURL': ''}
            self.answer(json.dumps({'status': 0, 'data': data}).encode('utf-8'), 'application/json')
        else:
            self.send_error(404)

    def do_GET(self):
        if self.path.startswith('/download/') and args.download:
            with open(args.download, 'rb') as f:
                self.answer(f.read(), 'application/octet-stream')
        else:
            self.send_error(404)


if __name__ == '__main__':
    p = argparse.ArgumentParser()
    p.add_argument('port', type=int)
    p.add_argument('--store', default='received')
    p.add_argument('--latest', default='1.0.0')
    p.add_argument('--strategy', type=int, default=1)
    p.add_argument('--download')
    args = p.parse_args()
    ThreadingHTTPServer(('127.0.0.1', args.port), Handler).serve_forever()
