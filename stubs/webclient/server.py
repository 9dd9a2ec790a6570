#!/usr/bin/env python3
"""Stand-in for the web messaging client that the program drives in a browser.

It serves one page and a small JSON API on 127.0.0.1, with its state in memory, seeded from a JSON
file: sign-in by a QR token (confirmed by POST /api/qr/confirm, standing in for the phone app) or by
phone number with a code printed here; contacts, chats and groups; a chat view that sends text and
files; add contact by phone number; group members and add member by user name.
GET /api/dump gives the whole state, so a run can see what arrived.
Usage: server.py PORT SEED.json
"""
import http.cookies, json, random, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from pathlib import Path
from urllib.parse import parse_qs

PAGE = (Path(__file__).parent / 'index.html').read_bytes()
lock = threading.Lock()
state = json.loads(Path(sys.argv[2]).read_text())
state.setdefault('messages', [])
sessions = {}  # sid -> {'token', 'signed_in', 'code'}


def say(line):
    print(line, flush=True)


def user_view(u):
    return {'id': u['id'], 'name': f"{u['first_name']} {u['last_name']}".strip(),
            'username': u.get('username', ''), 'phone': u.get('phone', '')}


def find_user(key):
    for u in state['users']:
        if key in (str(u['id']), '@' + u.get('username', ''), u.get('phone')):
            return u


def find_group(key):
    for g in state['groups']:
        if str(g['id']) == key:
            return g


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def session(self):
        cookie = http.cookies.SimpleCookie(self.headers.get('Cookie', ''))
        sid = cookie['sid'].value if 'sid' in cookie else None
        if sid not in sessions:
            sid = secrets.token_hex(8)
            sessions[sid] = {'token': secrets.token_hex(4), 'signed_in': False, 'code': None}
            say(f"qr token {sessions[sid]['token']}")
        return sid, sessions[sid]

    def reply(self, code, body, sid=None, kind='application/json'):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        if sid:
            self.send_header('Set-Cookie', f'sid={sid}; Path=/; Max-Age=31536000')
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        path, _, query = self.path.partition('?')
        with lock:
            if path == '/':
                return self.reply(200, PAGE, kind='text/html; charset=utf-8')
            if path == '/api/dump':
                return self.reply(200, state)
            if not path.startswith('/api/'):
                return self.reply(404, {'error': 'Not found'})
            sid, s = self.session()
            if path == '/api/state':
                return self.reply(200, {'signed_in': s['signed_in'], 'qr_token': s['token']}, sid)
            if not s['signed_in']:
                return self.reply(401, {'error': 'Not signed in'}, sid)
            me = find_user(str(state['me']))
            if path == '/api/contacts':
                return self.reply(200, [user_view(find_user(str(i))) for i in me['contacts']], sid)
            if path == '/api/chats':
                return self.reply(200, [{'id': g['id'], 'title': g['title'], 'type': 'group'} for g in state['groups']], sid)
            if path == '/api/chat':
                peer = parse_qs(query).get('peer', [''])[0]
                g, u = find_group(peer), find_user(peer)
                if not g and not u:
                    return self.reply(404, {'error': f'Chat {peer} not found'}, sid)
                chat = {'id': g['id'], 'title': g['title'], 'type': 'group',
                        'members': [user_view(find_user(str(i))) for i in g['members']]} if g else \
                    dict(user_view(u), title=user_view(u)['name'], type='user')
                chat['messages'] = [m for m in state['messages'] if m['chat'] == chat['id']]
                return self.reply(200, chat, sid)
        self.reply(404, {'error': 'Not found'})

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))) or b'{}')
        path = self.path
        with lock:
            if path == '/api/qr/confirm':
                for s in sessions.values():
                    if s['token'] == body.get('token'):
                        s['signed_in'] = True
                        say('signed in by qr token')
                        return self.reply(200, {'ok': True})
                return self.reply(404, {'error': 'Unknown token'})
            sid, s = self.session()
            me = find_user(str(state['me']))
            if path == '/api/login/phone':
                if body.get('phone', '').replace(' ', '') != me['phone']:
                    return self.reply(400, {'error': 'This phone number is not registered'}, sid)
                s['code'] = str(random.randint(10000, 99999))
                say(f"login code {s['code']}")
                return self.reply(200, {'ok': True}, sid)
            if path == '/api/login/code':
                if not s['code'] or body.get('code', '').strip() != s['code']:
                    return self.reply(400, {'error': 'Invalid code'}, sid)
                s['signed_in'] = True
                say('signed in by phone')
                return self.reply(200, {'ok': True}, sid)
            if not s['signed_in']:
                return self.reply(401, {'error': 'Not signed in'}, sid)
            if path == '/api/send':
                chat = find_group(str(body.get('chat'))) or find_user(str(body.get('chat')))
                if not chat:
                    return self.reply(404, {'error': 'Chat not found'}, sid)
                state['messages'].append({'chat': chat['id'], 'from': me['id'], 'text': body.get('text', ''),
                                          'file': body.get('file', ''), 'size': body.get('size', 0), 'caption': body.get('caption', ''),
                                          'date': int(time.time())})
                return self.reply(200, {'ok': True}, sid)
            if path == '/api/contacts/add':
                u = find_user(body.get('phone', '').strip())
                if not u or not u.get('phone'):
                    return self.reply(400, {'error': 'No user has this phone number'}, sid)
                if u['id'] in me['contacts']:
                    return self.reply(400, {'error': 'Already in your contacts'}, sid)
                me['contacts'].append(u['id'])
                return self.reply(200, {'ok': True, 'name': user_view(u)['name']}, sid)
            if path == '/api/groups/add_member':
                g, u = find_group(str(body.get('group'))), find_user('@' + body.get('username', '').lstrip('@'))
                if not g:
                    return self.reply(404, {'error': 'Group not found'}, sid)
                if not u:
                    return self.reply(400, {'error': 'No user has this user name'}, sid)
                if u['id'] in g['members']:
                    return self.reply(400, {'error': 'Already a member'}, sid)
                g['members'].append(u['id'])
                return self.reply(200, {'ok': True, 'name': user_view(u)['name']}, sid)
        self.reply(404, {'error': 'Not found'})


server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
say(f'listening on http://127.0.0.1:{sys.argv[1]}/')
server.serve_forever()
