#!/usr/bin/env python3
"""Stand-in for the partner systems the synchronisation (api/syn) sends to and for the SELVIRO case service:
the syn_puntoIntegracion rows' urlConsumir point here. Every request is stored (recibidos.jsonl in the folder
given) and answered in the shape the callers parse:
  POST /auth {usuario, clave}        -> {"token": ...}; later requests with an unknown Bearer token get 401
  /selviro/...                       -> registers a case per numeroOT: {"code":"200","numCaso","servicios":[{"numAutorizacion"}]},
                                        or code 985 with the case and authorization when the OT already has one
  any other path                     -> what was set for it with PUT /_respuesta/<path> (e.g. {"state":true,"data":[...]};
                                        a body that is not JSON is answered as that text), else {"state": true, "message": "recibido", "id": <n>}
  GET /_recibidos[?ruta=/prefix]     -> the requests stored, oldest first
usage: socios.py <host> <port> <folder>"""
import json, os, sys, threading, uuid
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

HOST, PORT, CARPETA = sys.argv[1], int(sys.argv[2]), sys.argv[3]
os.makedirs(CARPETA, exist_ok=True)
RECIBIDOS = os.path.join(CARPETA, "recibidos.jsonl")
ESTADO = os.path.join(CARPETA, "estado.json")
lock = threading.Lock()


def cargar_estado():
    if os.path.exists(ESTADO):
        with open(ESTADO) as f:
            return json.load(f)
    return {"tokens": [], "respuestas": {}, "casos": {}, "siguiente": 1}


def guardar_estado(estado):
    with open(ESTADO, "w") as f:
        json.dump(estado, f)


def numero_ot(cuerpo):
    obj = cuerpo[0] if isinstance(cuerpo, list) and cuerpo else cuerpo
    if isinstance(obj, dict):
        for k, v in obj.items():
            if k.lower() in ("numeroot", "numero_ot", "ot"):
                return str(v)
    return None


class Manejador(BaseHTTPRequestHandler):
    def _responder(self, codigo, objeto):
        datos = (objeto if isinstance(objeto, str) else json.dumps(objeto)).encode()
        self.send_response(codigo)
        self.send_header("Content-Type", "text/plain; charset=utf-8" if isinstance(objeto, str) else "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(datos)))
        self.end_headers()
        self.wfile.write(datos)

    def _atender(self):
        partes = urlsplit(self.path)
        largo = int(self.headers.get("Content-Length") or 0)
        texto = self.rfile.read(largo).decode("utf-8") if largo else ""
        try:
            cuerpo = json.loads(texto) if texto.strip() else None
        except ValueError:
            cuerpo = texto
        with lock:
            estado = cargar_estado()
            if partes.path == "/_recibidos":
                ruta = parse_qs(partes.query).get("ruta", [""])[0]
                with open(RECIBIDOS) if os.path.exists(RECIBIDOS) else open(os.devnull) as f:
                    filas = [json.loads(l) for l in f if l.strip()]
                return self._responder(200, [r for r in filas if r["ruta"].startswith(ruta)])
            if partes.path.startswith("/_respuesta/") and self.command == "PUT":
                estado["respuestas"]["/" + partes.path[len("/_respuesta/"):]] = cuerpo
                guardar_estado(estado)
                return self._responder(200, {"ok": True})
            n = estado["siguiente"]
            estado["siguiente"] = n + 1
            registro = {"id": n, "metodo": self.command, "ruta": self.path, "cuerpo": cuerpo,
                        "headers": {k: v for k, v in self.headers.items() if k.lower() not in ("host", "content-length", "connection")}}
            with open(RECIBIDOS, "a") as f:
                f.write(json.dumps(registro) + "\n")
            autorizacion = self.headers.get("Authorization", "")
            if partes.path == "/auth":
                if not isinstance(cuerpo, dict) or not cuerpo.get("usuario") or not cuerpo.get("clave"):
                    guardar_estado(estado)
                    return self._responder(401, {"message": "credenciales incompletas"})
                token = uuid.uuid4().hex
                estado["tokens"].append(token)
                guardar_estado(estado)
                return self._responder(200, {"token": token})
            if autorizacion.startswith("Bearer ") and autorizacion[7:] not in estado["tokens"]:
                guardar_estado(estado)
                return self._responder(401, {"message": "token no valido"})
            if partes.path.startswith("/selviro/"):
                ot = numero_ot(cuerpo)
                if ot is None:
                    respuesta = {"code": "400", "message": "falta numeroOT"}
                elif ot in estado["casos"]:
                    caso, aut = estado["casos"][ot]
                    respuesta = {"code": "985", "message": "Error actualizando el numero de OT, ya se encuentra un  caso: %s y numero de autorizacion: %s para este numero de OT: %s" % (caso, aut, ot)}
                else:
                    caso, aut = str(5000 + n), str(7000 + n)
                    estado["casos"][ot] = [caso, aut]
                    respuesta = {"code": "200", "message": "Caso creado", "numCaso": caso, "servicios": [{"numAutorizacion": aut}]}
                guardar_estado(estado)
                return self._responder(200, respuesta)
            guardar_estado(estado)
            respuesta = estado["respuestas"].get(partes.path, {"state": True, "message": "recibido", "id": n})
            return self._responder(200, respuesta)

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = _atender

    def log_message(self, formato, *args):
        sys.stderr.write("%s %s\n" % (self.command, self.path))


ThreadingHTTPServer((HOST, PORT), Manejador).serve_forever()
