#!/usr/bin/env python3
"""STAND-IN, for tests and local runs only: the outside servers the pharmacy parts call.

One process on 127.0.0.1. It is an HTTP proxy for the fixed hosts that the code names
(programs run with http_proxy/https_proxy pointing at it; https is answered after CONNECT
with a certificate signed by a CA made here with openssl, which Mono trusts after
`cert-sync --user <ca>`), and it also answers the addresses the App.config files name
(http://127.0.0.1:PORT/...). Every answer is computed from the request and from the files
of the data folder; nothing is canned.

    python3 stubs/servidores.py --puerto 8765 --datos DIR [--ca DIR]

It prints "puerto N" and "ca FILE" when it is ready.
"""
import argparse
import datetime
import email.parser
import email.policy
import html
import http.server
import itertools
import os
import secrets
import socketserver
import ssl
import subprocess
import urllib.parse
import warnings
import xml.etree.ElementTree as ET

HOSTS = ["www.primary-server.example", "www.secondary-server.example", "drogueria.delsud.com.ar",
         "soap.validador.example", "servicios-online.example"]
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
NS_ADESFA = "http://autorizaciones.example/servicios/farmacias"
NUMEROS = itertools.count(700001)
OPCIONES = None


# ---------------------------------------------------------------- ADESFA
def local(tag):
    return tag.rsplit("}", 1)[-1]


def buscar(raiz, nombre):
    """First element named nombre (any namespace), or None."""
    return next((e for e in raiz.iter() if local(e.tag) == nombre), None)


def texto(raiz, nombre):
    e = buscar(raiz, nombre) if raiz is not None else None
    return (e.text or "").strip() if e is not None else ""


def leer_adesfa(mensaje):
    if isinstance(mensaje, str):
        mensaje = mensaje.encode("utf-8")
    return ET.fromstring(mensaje.strip().lstrip(b"\xef\xbb\xbf"))


def respuesta_adesfa(mensaje, anular=False, prestador=None, encabezado="", nota=""):
    """ADESFA reply built from the request: its reference, its items, and a code by rule.
    prestador replaces the provider code, encabezado is added to EncabezadoMensaje, nota is
    the Rta's Mensaje.

    Rule: an item whose requested quantity is not a positive whole number is rejected, and
    one rejected item rejects the prescription (CodRtaGeneral 1). A cancellation is confirmed
    for the reference it names."""
    pedido = leer_adesfa(mensaje)
    accion = texto(pedido, "CodAccion")
    nro = texto(pedido, "NroReferencia") or ("" if anular else str(next(NUMEROS)))
    filas, rechazo = [], False
    for item in (e for e in pedido.iter() if local(e.tag) == "Item"):
        cantidad = texto(item, "CantidadSolicitada") or texto(item, "Cantidad")
        valida = cantidad.isdigit() and int(cantidad) > 0
        rechazo = rechazo or not valida
        filas.append("<Item><NroItem>%s</NroItem><CodBarras>%s</CodBarras>"
                     "<CantidadAprobada>%s</CantidadAprobada><CodRta>%d</CodRta></Item>"
                     % (texto(item, "NroItem"), texto(item, "CodBarras"),
                        cantidad if valida else "0", 0 if valida else 1))
    if anular:
        codigo, descripcion = (0, "ANULACION CONFIRMADA") if nro else (1, "SIN REFERENCIA A ANULAR")
    else:
        codigo, descripcion = (1, "RECHAZADA: CANTIDAD INVALIDA") if rechazo else (0, "APROBADA")
    return ('<?xml version="1.0" encoding="UTF-8"?>\r\n<MensajeADESFA version="3.1.0">'
            "<EncabezadoMensaje><TipoMsj>210</TipoMsj><CodAccion>%s</CodAccion>%s"
            "<Prestador><Codigo>%s</Codigo></Prestador>"
            "<Rta><CodRtaGeneral>%d</CodRtaGeneral><Descripcion>%s</Descripcion><Mensaje>%s</Mensaje></Rta>"
            "<NroReferencia>%s</NroReferencia></EncabezadoMensaje>"
            "<EncabezadoReceta><Financiador><Codigo>%s</Codigo></Financiador></EncabezadoReceta>"
            "<DetalleReceta>%s</DetalleReceta></MensajeADESFA>"
            % (accion, encabezado, prestador or texto(buscar(pedido, "Prestador"), "Codigo"), codigo, descripcion, html.escape(nota), nro,
               texto(buscar(pedido, "Financiador"), "Codigo"), "".join(filas)))


def sobre(cuerpo):
    return ('<s:Envelope xmlns:s="%s"><s:Body>%s</s:Body></s:Envelope>' % (SOAP, cuerpo)).encode("utf-8")


def autorizaciones_adesfa(pedido):
    """WCF service AutorizacionesAdesfa (BasicHttpBinding, data contracts)."""
    operacion = pedido.headers.get("SOAPAction", "").strip('"').rsplit("/", 1)[-1]
    raiz = ET.fromstring(pedido.cuerpo)
    if not texto(raiz, "ClavePrestador"):
        campos = "<a:Mensaje>Credenciales invalidas: falta la clave del prestador</a:Mensaje>"
    elif operacion in ("Autorizar", "Anular"):
        campos = "<a:MensajeAdesfa>%s</a:MensajeAdesfa>" % html.escape(
            respuesta_adesfa(texto(raiz, "MensajeAdesfa"), operacion == "Anular"), quote=False)
    else:
        campos = "<a:Mensaje>Operacion %s no disponible</a:Mensaje>" % html.escape(operacion)
    return 200, "text/xml; charset=utf-8", sobre(
        '<{0}Response xmlns="{1}"><{0}Result xmlns:a="{1}" '
        'xmlns:i="http://www.w3.org/2001/XMLSchema-instance">{2}</{0}Result></{0}Response>'
        .format(operacion, NS_ADESFA, campos))


# ---------------------------------------------------------------- primary and secondary sites
# Each site serves the folder <datos>/<host>/; a site whose folder is missing is down (503).
def carpeta_sitio(pedido):
    carpeta = os.path.join(OPCIONES.datos, pedido.host)
    return carpeta if os.path.isdir(carpeta) else None


def archivo_del_sitio(carpeta, nombre):
    """The file a request names ("transfer|DI261214.RAR" or "transfer/DI261214.RAR"), or None."""
    partes = [p for p in nombre.replace("|", "/").split("/") if p not in ("", ".", "..")]
    ruta = os.path.join(carpeta, *partes) if partes else carpeta
    return ruta if os.path.isfile(ruta) else None


def fecha_de(ruta):
    return datetime.datetime.fromtimestamp(os.path.getmtime(ruta)).strftime("%Y-%m-%d %H:%M:%S")


def cuentas(ruta):
    """The accounts a run gives a stand-in: the words of the file, none when it is missing."""
    return open(ruta).read().split() if os.path.exists(ruta) else []


def leer_formulario(pedido):
    """Fields of a multipart/form-data body: name -> bytes."""
    mensaje = email.parser.BytesParser(policy=email.policy.default).parsebytes(
        b"Content-Type: " + pedido.headers.get("Content-Type", "").encode() + b"\r\n\r\n" + pedido.cuerpo)
    return {parte.get_param("name", header="content-disposition"): parte.get_payload(decode=True)
            for parte in mensaje.iter_parts()}


def guardar_subida(carpeta, nombre, datos):
    destino = os.path.join(carpeta, "subidas")
    os.makedirs(destino, exist_ok=True)
    with open(os.path.join(destino, os.path.basename(nombre)), "wb") as f:
        f.write(datos)


def sitio(pedido):
    carpeta = carpeta_sitio(pedido)
    if carpeta is None:
        return 503, "text/plain", b"sitio fuera de servicio"
    partes = pedido.ruta.strip("/").split("/")
    api = partes[:3] if len(partes) == 5 else []
    if pedido.ruta == "/upload.php" and pedido.metodo == "POST":
        campos = leer_formulario(pedido)
        guardar_subida(carpeta, campos["nombre"].decode(), campos["archivo"])
        return 200, "text/plain", b"OK"
    if api == ["DescargasWebApi", "api", "Archivos"] and pedido.metodo == "POST":
        guardar_subida(carpeta, partes[3], next(iter(leer_formulario(pedido).values())))
        return 200, "text/plain", b"OK"
    if pedido.ruta in ("/getdate.php", "/download.php"):
        nombre = pedido.consulta.get("archivo", [""])[0]
    elif api in (["DescargasWebApi", "api", "ArchivoFecha"], ["DescargasWebApi", "api", "Archivos"]):
        nombre = partes[3]
    else:
        nombre = pedido.ruta
    ruta = archivo_del_sitio(carpeta, nombre)
    if ruta is None:
        return 404, "text/plain", b"no existe"
    if pedido.ruta == "/getdate.php":
        return 200, "text/plain", b"", {"archivo-Date": fecha_de(ruta), "archivo-Length": str(os.path.getsize(ruta))}
    if api == ["DescargasWebApi", "api", "ArchivoFecha"]:
        return 200, "text/plain", b"", {"Content-Date": fecha_de(ruta)}
    return 200, "application/octet-stream", open(ruta, "rb").read()


# ---------------------------------------------------------------- drugstore site (offers)
# <datos>/drogueria.delsud.com.ar/ holds cuentas.txt (lines "customer|password|user") and the
# spreadsheet ofertas.xls; every request is appended to accesos.log there.
SESIONES = set()


def drogueria(pedido):
    carpeta = os.path.join(OPCIONES.datos, pedido.host)
    os.makedirs(carpeta, exist_ok=True)
    with open(os.path.join(carpeta, "accesos.log"), "a") as f:
        f.write("%s %s\n" % (pedido.metodo, pedido.ruta))
    cookie = pedido.headers.get("Cookie", "")
    sesion = next((c.split("=", 1)[1] for c in cookie.replace(" ", "").split(";") if c.startswith("sesion=")), None)
    pagina = lambda texto: (200, "text/html; charset=utf-8", ("<html><body>%s</body></html>" % texto).encode())
    if pedido.ruta == "/Account/Login" and pedido.metodo == "POST":
        campos = urllib.parse.parse_qs(pedido.cuerpo.decode("utf-8"), keep_blank_values=True)
        cuenta = "|".join(campos.get(c, [""])[0] for c in ("Customer", "Password", "User"))
        if cuenta not in cuentas(os.path.join(carpeta, "cuentas.txt")):
            return 200, "application/json", b'{"success":false,"message":"Usuario o clave incorrectos"}'
        nueva = secrets.token_hex(8)
        SESIONES.add(nueva)
        return 200, "application/json", b'{"success":true}', {"Set-Cookie": "sesion=%s; Path=/" % nueva}
    if pedido.ruta == "/Catalog/DownloadFile/29":
        if sesion not in SESIONES:
            return 401, "text/html", b"<html><body>Debe ingresar</body></html>"
        return 200, "application/vnd.ms-excel", open(os.path.join(carpeta, "ofertas.xls"), "rb").read()
    if pedido.ruta == "/ShoppingCart":
        return pagina("Carrito" if sesion in SESIONES else "Debe ingresar")
    if pedido.ruta in ("/", "/Home/Index"):
        return pagina("Drogueria")
    return 404, "text/plain", b"no existe"


# ---------------------------------------------------------------- validators of 002 (MIDERIO)
def mensaje_del_sobre(raiz, parte=None):
    """The ADESFA request inside a SOAP body: raw child elements, or escaped text of a part."""
    if parte is not None:
        return texto(raiz, parte)
    return ET.tostring(buscar(raiz, "MensajeADESFA"))


def sobre_rpc(operacion, espacio, parte, contenido):
    """rpc SOAP reply with one string part, in the service's namespace as the client writes its own."""
    return ('<SOAP-ENV:Envelope xmlns:SOAP-ENV="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
            'xmlns:xsd="http://www.w3.org/2001/XMLSchema"><SOAP-ENV:Body><%sResponse xmlns="%s">'
            '<%s xsi:type="xsd:string">%s</%s></%sResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>'
            % (SOAP, operacion, espacio, parte, html.escape(contenido, quote=False), parte, operacion)).encode("utf-8")


def cofa(pedido):
    """COFA validarXML (rpc/encoded), reply in the part respuesta."""
    raiz = ET.fromstring(pedido.cuerpo)
    return 200, "text/xml; charset=utf-8", sobre_rpc("validarXML", "urn:Validacion", "respuesta",
                                                      respuesta_adesfa(mensaje_del_sobre(raiz, "mensaje")))


def norrelia(pedido):
    """NORRELIA validarReceta / anularReceta (rpc/encoded), reply in an s-gensym3 part."""
    operacion = pedido.headers.get("SOAPAction", "").strip('"').rsplit("#", 1)[-1]
    raiz = ET.fromstring(pedido.cuerpo)
    return 200, "text/xml; charset=utf-8", sobre_rpc(operacion, "urn:ValidarRecetaHandler", "s-gensym3",
                                                      respuesta_adesfa(mensaje_del_sobre(raiz, "xml"), operacion == "anularReceta"))


def validador_soap(pedido, prestador=None, con_terminal=False):
    """A validator that takes the message as raw XML inside validar and answers it escaped."""
    raiz = ET.fromstring(pedido.cuerpo)
    terminal = buscar(raiz, "Terminal")
    encabezado = ET.tostring(terminal, encoding="unicode") if con_terminal and terminal is not None else ""
    mensaje = mensaje_del_sobre(raiz)
    prestador = prestador(leer_adesfa(mensaje)) if prestador else None
    respuesta = respuesta_adesfa(mensaje, texto(raiz, "CodAccion") == "20010", prestador, encabezado)
    return 200, "text/xml; charset=utf-8", sobre(
        "<validarResponse><return>%s</return></validarResponse>" % html.escape(respuesta, quote=False))


def concentrador(pedido):
    """The PAMI concentrador: it knows the pharmacy by its own number (9 and the pharmacy's code)
    and sends the request's Terminal back."""
    return validador_soap(pedido, lambda m: "9" + texto(buscar(m, "Prestador"), "Codigo"), True)


# ---------------------------------------------------------------- IMED and FARMALINK (003)
# SOAP operations that carry the ADESFA message escaped in MensajeAdesfa; FARMALINK also takes a
# Credencial, checked against the lines "usuario;clave" of <datos>/farmalink/cuentas.txt.
def autorizador(pedido, con_credencial):
    raiz = ET.fromstring(pedido.cuerpo)
    operacion = local(buscar(raiz, "Body")[0].tag)
    if con_credencial:
        if "%s;%s" % (texto(raiz, "Usuario"), texto(raiz, "Clave")) not in cuentas(os.path.join(OPCIONES.datos, "farmalink", "cuentas.txt")):
            return 500, "text/xml; charset=utf-8", sobre(
                "<s:Fault><faultcode>s:Client</faultcode><faultstring>Credencial invalida para %s</faultstring></s:Fault>"
                % html.escape(texto(raiz, "Usuario")))
    respuesta = respuesta_adesfa(texto(raiz, "MensajeAdesfa"), operacion.startswith("Anulacion"), nota=operacion)
    return 200, "text/xml; charset=utf-8", sobre('<{0}Response xmlns="http://autorizador.example/adesfa"><{0}Result>{1}</{0}Result></{0}Response>'
                                                 .format(operacion, html.escape(respuesta, quote=False)))


RUTAS = {
    ("servicios-online.example", "/adesfa/AutorizacionesAdesfa.svc"): autorizaciones_adesfa,
    ("127.0.0.1", "/cofa/validacion"): cofa,
    ("127.0.0.1", "/norrelia/ValidarRecetaHandler"): norrelia,
    ("soap.validador.example", "/"): concentrador,
    ("127.0.0.1", "/imed/autorizador"): lambda pedido: autorizador(pedido, False),
    ("127.0.0.1", "/farmalink/autorizador"): lambda pedido: autorizador(pedido, True),
}
RUTAS.update({("127.0.0.1", "/validador/" + n): validador_soap for n in ("art", "ospical", "ospbb", "policia")})
SITIOS = {"www.primary-server.example": sitio, "www.secondary-server.example": sitio, "drogueria.delsud.com.ar": drogueria}


# ---------------------------------------------------------------- HTTP, proxy and TLS
class Pedido:
    def __init__(self, handler, host, url, cuerpo):
        self.host, self.cuerpo = host, cuerpo
        self.metodo, self.headers = handler.command, handler.headers
        self.ruta, self.consulta = urllib.parse.unquote(url.path), urllib.parse.parse_qs(url.query)


class Manejador(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    host_tls = None

    def log_message(self, formato, *args):
        pass

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        self.send_response(200, "Connection established")
        self.end_headers()
        conexion = self.server.tls.wrap_socket(self.connection, server_side=True)
        type("ManejadorTLS", (Manejador,), {"host_tls": host})(conexion, self.client_address, self.server)
        self.close_connection = True

    def leer_cuerpo(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            partes = []
            while True:
                largo = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                if not largo:
                    self.rfile.readline()
                    return b"".join(partes)
                partes.append(self.rfile.read(largo))
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def atender(self):
        url = urllib.parse.urlsplit(self.path)
        host = self.host_tls or url.hostname or "127.0.0.1"
        pedido = Pedido(self, host, url, self.leer_cuerpo())
        ruta = RUTAS.get((host if host in HOSTS else "127.0.0.1", url.path)) or SITIOS.get(host)
        try:
            if ruta is None:
                respuesta = (404, "text/plain", b"no existe " + self.path.encode())
            else:
                respuesta = ruta(pedido)
        except Exception as ex:  # the client sees a server error, as with a real server
            respuesta = (500, "text/plain", ("error: %r" % ex).encode())
        codigo, tipo, cuerpo = respuesta[:3]
        encabezados = respuesta[3] if len(respuesta) > 3 else {}
        self.send_response(codigo)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(cuerpo)))
        for clave, valor in encabezados.items():
            self.send_header(clave, valor)
        self.end_headers()
        self.wfile.write(cuerpo)

    do_GET = do_POST = atender


class Servidor(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True
    allow_reuse_address = True


def preparar_ca(carpeta):
    """CA and a certificate for every fixed host, made once with openssl and kept in carpeta."""
    os.makedirs(carpeta, exist_ok=True)
    ca, clave, cert, llave = (os.path.join(carpeta, n) for n in ("ca.pem", "ca.key", "srv.pem", "srv.key"))
    if not os.path.exists(cert):
        correr = lambda *a: subprocess.run(a, check=True, capture_output=True)
        correr("openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", clave, "-out", ca,
               "-days", "3650", "-subj", "/CN=Servidores de prueba CA")
        extension = os.path.join(carpeta, "ext.cnf")
        with open(extension, "w") as f:
            f.write("basicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\nsubjectAltName="
                    + ",".join("DNS:" + h for h in HOSTS) + "\n")
        correr("openssl", "req", "-newkey", "rsa:2048", "-nodes", "-keyout", llave, "-out", cert + ".csr",
               "-subj", "/CN=servidores")
        correr("openssl", "x509", "-req", "-in", cert + ".csr", "-CA", ca, "-CAkey", clave, "-CAcreateserial",
               "-out", cert, "-days", "3650", "-extfile", extension)
    contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    warnings.simplefilter("ignore", DeprecationWarning)  # old clients still ask for TLS 1.0
    contexto.minimum_version = ssl.TLSVersion.TLSv1
    contexto.set_ciphers("DEFAULT:@SECLEVEL=0")
    contexto.load_cert_chain(cert, llave)
    return ca, contexto


def main():
    global OPCIONES
    p = argparse.ArgumentParser()
    p.add_argument("--puerto", type=int, default=8765)
    p.add_argument("--datos", default=".")
    p.add_argument("--ca", default=os.path.join(os.path.expanduser("~"), ".cache", "servidores-stub"))
    OPCIONES = p.parse_args()
    servidor = Servidor(("127.0.0.1", OPCIONES.puerto), Manejador)
    ca, servidor.tls = preparar_ca(OPCIONES.ca)
    print("puerto %d" % servidor.server_address[1], flush=True)
    print("ca %s" % ca, flush=True)
    servidor.serve_forever()


if __name__ == "__main__":
    main()
