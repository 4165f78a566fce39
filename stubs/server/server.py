"""Stand-in for the document server that the client reaches at the HTTPS_HTTP setting (MyGlobals.sftp_http)
through HTTP_ZENBEVIK.cs. It keeps its data in a SQLite database. When the database file does not exist,
the server creates it from seed.sql beside this file. Seed rows whose GLC_FIRMAS.FICHERO is 'file:NAME' get
the bytes of the file NAME beside this file.

Usage: python3 server.py [DB] [--port PORT] [--share HTTPS_HOST]
  DB       database file (default $TELMENO_DB, else telmeno.db in the current folder)
  --port   port on 127.0.0.1 (default $TELMENO_PORT, else 8765)
  --share  the client's HTTPS_HOST (default $TELMENO_SHARE). In REDLOCAL mode the client copies a GETIMG file
           from HTTPS_HOST + "\\out\\" + NAME, so the server writes it at that exact path string. On Linux
           this is one file named '<last part>\\out\\NAME' in the parent folder of HTTPS_HOST.

Requests are GET requests with the query joined by '&'. Each part is split at its first '=' and
percent-decoded. Every reply is iso-8859-1 text whose first two characters are a code, where "00" means done.
  ope=connect&user=MAIL&passwd=PWD      -> 00~GERINI~WEB~EMPRESA~USUARIO (first row), or 10 + message
  ope=SQL&para=SQL&...&user&passwd      -> 00 + rows (each value followed by '~'; rows split by 0x7F), or 20 +
                                           error. A leading '*' is dropped. The SQL runs exactly as sent.
  ope=GETIMG&para=TABLA|CAMPO|IDENTI    -> writes the BLOB to the share folder, then 00 + file name, or 30 + message
  ope=PRESCAN&idocu=TYPE                -> 00~ + KEY=VALUE pairs joined by '~' from GI_DOCU_CONFIG (empty values left
                                           out; the '~' makes even a reply without keys reset the client), or 40 + message
  ope=NEWTICKET|NEWFACT&idocu&firmada   -> adds a row to XW_DOCUMENTOS, then 00~ID
  /pfx/IDENTI                           -> the raw GLC_FIRMAS.FICHERO bytes (the FIRMA_URL of PRESCAN)
Every operation except connect and /pfx needs a valid user and passwd (else 10 + message).
"""
import argparse, os, re, sqlite3
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

HERE = os.path.dirname(os.path.abspath(__file__))
IMAGEN = ('IMAGEN_DPI', 'IMAGEN_PIXEL', 'IMAGEN_IFMT', 'IMAGEN_ITIF', 'IMAGEN_IJPG', 'IMAGEN_OCR_DPI',
          'IMAGEN_OCR_PIXEL', 'IMAGEN_OCR_IFMT', 'IMAGEN_OCR_ITIF', 'IMAGEN_OCR_IJPG')
IDENT = re.compile(r'[A-Za-z_]\w*\Z', re.ASCII)
BADUSER = '10Usuario o contraseña incorrectos'


def seed(path):
    db = sqlite3.connect(path)
    with open(os.path.join(HERE, 'seed.sql'), encoding='utf-8') as f:
        db.executescript(f.read())
    for identi, ref in db.execute("select IDENTI, FICHERO from GLC_FIRMAS where FICHERO like 'file:%'").fetchall():
        with open(os.path.join(HERE, ref[5:]), 'rb') as f:
            data = f.read()
        db.execute('update GLC_FIRMAS set FICHERO = ?, FICHERO_SIZE = ? where IDENTI = ?', (data, len(data), identi))
    db.commit()
    db.close()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path.partition('?')
        q = {}
        for part in query.split('&'):
            k, _, v = part.partition('=')
            q.setdefault(unquote(k), unquote(v))
        db = sqlite3.connect(self.server.db)
        db.row_factory = sqlite3.Row
        try:
            m = re.fullmatch(r'/pfx/(\d+)', path)
            if m and 'ope' not in q:
                row = db.execute('select FICHERO from GLC_FIRMAS where IDENTI = ?', (int(m[1]),)).fetchone()
                return self.reply(200, row[0], 'application/x-pkcs12') if row and row[0] else self.reply(404, b'')
            text = self.ope(db, q)
        finally:
            db.close()
        self.reply(200, text.encode('iso-8859-1', 'replace'), 'text/plain; charset=iso-8859-1')

    def reply(self, status, body, ctype='text/plain'):
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def ope(self, db, q):
        ope, user, para = q.get('ope', ''), q.get('user', ''), q.get('para', '')
        rows = db.execute('select GERINI, WEB, EMPRESA, USUARIO from XW_USUARIOS where EMAIL = ? and PASSWORD = ?'
                          ' order by WEB, EMPRESA', (user, q.get('passwd', ''))).fetchall()
        if not rows:
            return BADUSER
        if ope == 'connect':
            return '00~' + '~'.join(rows[0])
        if ope == 'SQL':
            try:
                rows = db.execute(para.removeprefix('*')).fetchall()
                db.commit()
            except sqlite3.Error as e:
                return '20' + str(e)
            return '00' + '\x7f'.join(''.join(('' if v is None else str(v)) + '~' for v in r) for r in rows)
        if ope == 'GETIMG':
            tabla, campo, identi = (para.split('|') + ['', ''])[:3]
            if not (IDENT.match(tabla) and IDENT.match(campo) and identi.isdigit()):
                return '30Petición incorrecta: ' + para
            if not self.server.share:
                return '30Carpeta compartida no configurada'
            try:
                row = db.execute(f'select * from {tabla} where IDENTI = ?', (int(identi),)).fetchone()
                data = row and row[campo]
            except (sqlite3.Error, IndexError) as e:
                return '30' + str(e)
            if data is None or data == '':
                return '30No existe el fichero ' + para
            ext = row['FICHERO_TIPO'].lower() if 'FICHERO_TIPO' in row.keys() and row['FICHERO_TIPO'] else 'bin'
            name = f'{tabla.lower()}_{identi}.{ext}'
            out = self.server.share + '\\out\\' + name
            os.makedirs(os.path.dirname(out) or '.', exist_ok=True)
            with open(out, 'wb') as f:
                f.write(data.encode('utf-8') if isinstance(data, str) else data)
            return '00' + name
        if ope == 'PRESCAN':
            c = db.execute('select c.*, f.FICHERO_SIZE, f.CLAVE from GI_DOCU_CONFIG c'
                           ' left join GLC_FIRMAS f on f.IDENTI = c.FIRMA where c.IDOCU = ?',
                           (q.get('idocu', ''),)).fetchone()
            if not c:
                return '40Tipo de documento sin configuración: ' + q.get('idocu', '')
            v = {k: c[k] for k in IMAGEN}
            if c['FIRMA'] is not None:
                host = self.headers.get('Host') or '%s:%d' % self.server.server_address
                v.update(FIRMA_ID=f"firma_{c['FIRMA']}.pfx", FIRMA_URL=f"http://{host}/pfx/{c['FIRMA']}",
                         FIRMA_SIZE=c['FICHERO_SIZE'], FIRMA_PASSWORD=c['CLAVE'])
            return '00~' + '~'.join(f'{k}={x}' for k, x in v.items() if x not in (None, ''))
        if ope in ('NEWTICKET', 'NEWFACT'):
            cur = db.execute('insert into XW_DOCUMENTOS (OPE, IDOCU, WEB, EMPRESA, USUARIO, EMAIL, FIRMADA, FECHA)'
                             " values (?, ?, ?, ?, ?, ?, ?, datetime('now'))",
                             (ope, q.get('idocu', ''), q.get('web', ''), q.get('empresa', ''), q.get('dir2', ''),
                              user, 'S' if q.get('firmada') == 'S' else 'N'))
            db.commit()
            return f'00~{cur.lastrowid}'
        return '90Operación desconocida: ' + ope


def main():
    ap = argparse.ArgumentParser(description='Stand-in for the HTTPS_HTTP server of the client.')
    ap.add_argument('db', nargs='?', default=os.environ.get('TELMENO_DB', 'telmeno.db'))
    ap.add_argument('--port', type=int, default=int(os.environ.get('TELMENO_PORT', 8765)))
    ap.add_argument('--share', default=os.environ.get('TELMENO_SHARE', ''))
    a = ap.parse_args()
    if not os.path.exists(a.db):
        seed(a.db)
    srv = ThreadingHTTPServer(('127.0.0.1', a.port), Handler)
    srv.db, srv.share = a.db, a.share
    srv.serve_forever()


if __name__ == '__main__':
    main()
