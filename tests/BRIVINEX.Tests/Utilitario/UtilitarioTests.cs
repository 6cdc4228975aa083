/*
 * Covers the remaining api/util services: attachments written to disk and recorded in gen_archivo,
 * size recalculation, attachment lists, resource texts, per-application definitions, resending
 * recorded requests, the download page with encrypted link values, log compression, temp cleanup
 * and error codes. Tests seed and check rows through Sql and read the files the server wrote
 * straight from the site folder. The resend and download tests use helper HTTP servers on local
 * ports; each test first PUTs the content such a server must return for a path, then makes the
 * site call that path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Utilitario
{
    [Collection("sitio")]
    public class UtilitarioTests
    {
        /// <summary>
        /// Fixture shared through the "sitio" collection; same site as the report tests.
        /// </summary>
        private readonly Sitio m_sitio;
        private static readonly string m_str_sitio = Path.Combine(Sitio.Raiz, "src", "BRIVINEX");
        public UtilitarioTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Random 8-hex-digit suffix keeps file names unique in shared folders and in gen_archivo.
        /// </summary>
        private static string Unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        [Fact]
        public void Adjunto_SeGuardaEnSuCarpetaYEnGenArchivo()
        {
            string nombre = Unico("adj") + ".txt";
            // The attachment goes under the table key; codigo PRINCIPAL puts it in a lower-case
            // "principal" subfolder and sets esPrincipal to 1.
            var r = m_sitio.Enviar("POST", "api/util/adjunto", new JObject { { "doc_documento_ot", new JArray(new JObject {
                { "id", 4101 }, { "codigo", "PRINCIPAL" }, { "descripcion", "acta firmada" }, { "base64", Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 }) }, { "nombre", nombre } }) } }, m_sitio.Token());
            Assert.Equal(200, (int)r.Json[0]["respuesta"]);
            Assert.Equal("acta firmada", (string)r.Json[0]["descripcion"]);
            // Stored path is archivos/<tabla>/<id>/principal/<nombre>, and the five decoded bytes
            // must all be written.
            Assert.Equal(5, File.ReadAllBytes(Path.Combine(m_str_sitio, "archivos", "doc_documento_ot", "4101", "principal", nombre)).Length);
            Assert.Equal("4101\tdoc_documento_ot\t1", m_sitio.Sql($"select idObjeto, tabla, esPrincipal from gen_archivo where archivo = '{nombre}'"));
        }

        [Fact]
        public void CalcularTamano_GuardaElTamanoDeCadaArchivo()
        {
            string nombre = Unico("tam") + ".bin";
            // Attachment without codigo, with 1234 zero bytes, so the recalculated size can be
            // checked exactly.
            m_sitio.Enviar("POST", "api/util/adjunto", new JObject { { "equ_equipo", new JArray(new JObject {
                { "id", 4102 }, { "descripcion", "placa" }, { "base64", Convert.ToBase64String(new byte[1234]) }, { "nombre", nombre } }) } }, m_sitio.Token());
            // Empty body; the call recomputes the stored size of every archive and only replies
            // with a status.
            var r = m_sitio.Enviar("POST", "api/util/adjunto/calcularTamano", "", Sitio.Basic());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.Equal("1234", m_sitio.Sql($"select tamano from gen_archivo where archivo = '{nombre}'"));
        }

        [Fact]
        public void Adjuntos_ListaLosArchivosDelRegistro()
        {
            string nombre = Unico("lst") + ".pdf";
            m_sitio.Enviar("POST", "api/util/adjunto", new JObject { { "doc_documento_ot", new JArray(new JObject {
                { "id", 4103 }, { "descripcion", "informe" }, { "base64", "JVBERg==" }, { "nombre", nombre } }) } }, m_sitio.Token());
            // Lists by table and numeric id; the entry fields are PascalCase, TipoArchivo comes
            // from the extension, and Url points to archivos/<tabla>/<id>/<nombre>, without a
            // principal subfolder.
            var r = m_sitio.Enviar("GET", "api/util/adjuntos/doc_documento_ot/4103", null, m_sitio.Token());
            Assert.Equal(4103, (int)r.Json["id"]);
            var archivo = ((JArray)r.Json["archivos"]).Single(a => (string)a["Nombre"] == nombre);
            Assert.Equal("informe", (string)archivo["Descripcion"]);
            Assert.Equal("pdf", (string)archivo["TipoArchivo"]);
            Assert.EndsWith("archivos/doc_documento_ot/4103/" + nombre, (string)archivo["Url"]);
        }

        [Fact]
        public void RecursoTexto_DaElTextoDeLaLlave()
        {
            // Looks up one key in a resource file; the text keeps a {0} placeholder to be filled
            // later.
            var r = m_sitio.Enviar("GET", "api/util/recursos/res_mensajes/usuarioconReporte", null, Sitio.Basic());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.Contains("{0}", (string)r.Json["textoRecurso"]);
        }

        [Fact]
        public void RecursosXArchivo_ListaLlavesYValores()
        {
            var r = m_sitio.Enviar("GET", "api/util/recursos/res_mensajes", null, m_sitio.Token());
            // The whole file is listed as pairs under m_str_key and m_str_valor.
            var recurso = ((JArray)r.Json["recursos"]).Single(x => (string)x["m_str_key"] == "usuarioconReporte");
            Assert.Contains("{0}", (string)recurso["m_str_valor"]);
        }

        [Fact]
        public void Definiciones_SegunLaAplicacion()
        {
            string codigo = Unico("RPT");
            // Removes existing formatoOT and seccionesReporte settings first, so only these mobile
            // rows apply; formatoOT stores the report's id.
            m_sitio.Sql($"insert into rep_reporte (reporte, reporte_codigo) values ('Formato OT', '{codigo}');"
                + "delete from gen_parametroGeneral where parametroGeneral in ('formatoOT', 'seccionesReporte');"
                + $"insert into gen_parametroGeneral (parametroGeneral, modulo, valor) select 'formatoOT', 'mobile', id from rep_reporte where reporte_codigo = '{codigo}';"
                + "insert into gen_parametroGeneral (parametroGeneral, modulo, valor) values ('seccionesReporte', 'mobile', 'actividades,firmas');");
            // appcliente and sammapplogistica both turn the stored id back into the report code;
            // only sammapplogistica adds secciones and the logo path; paginasolicitud gives no
            // pdfReporte.
            Assert.Equal(codigo, (string)m_sitio.Enviar("GET", "api/util/def/appcliente", null, m_sitio.Token()).Json["pdfReporte"]);
            var logistica = m_sitio.Enviar("GET", "api/util/def/sammapplogistica", null, m_sitio.Token()).Json;
            Assert.Equal(codigo, (string)logistica["pdfReporte"]);
            Assert.Equal("actividades,firmas", (string)logistica["secciones"]);
            Assert.EndsWith("images/interfaz/logoempresa.png", (string)logistica["img"]);
            Assert.Null(m_sitio.Enviar("GET", "api/util/def/paginasolicitud", null, m_sitio.Token()).Json["pdfReporte"]);
        }

        [Fact]
        public void Reenvio_EnviaDeNuevoLasPeticionesMarcadas()
        {
            // The request body file the resend reads; the row is marked reenviar 1 and esExitosa
            // 0, and it targets calcularTamano on this same site.
            string ruta = Path.Combine(Sitio.Raiz, "var", Unico("reenvio") + ".json");
            File.WriteAllText(ruta, "{}");
            // insert ignore leaves usuario.demo untouched if it already exists.
            m_sitio.Sql("insert ignore into seg_usuario (usuario, clave, nombre, eid) values ('usuario.demo', SHA2('<PASSWORD>', 256), 'Demo', '01');"
                + $"insert into seg_registroPeticion (id_usuario, url, rutaJSON, reenviar, esExitosa) values (1, '{m_sitio.Url}api/util/adjunto/calcularTamano', '{ruta}', 1, 0);");
            string id = m_sitio.Sql($"select max(id) from seg_registroPeticion where rutaJSON = '{ruta}'");
            var r = m_sitio.Enviar("GET", "api/util/reenvio", null, Sitio.Basic());
            // The reply holds one entry per resent row, matched by id_peticion; the nested reply
            // text begins "{respuesta:200".
            var respuesta = ((JArray)r.Json).Single(x => (string)x["id_peticion"] == id);
            Assert.StartsWith("{respuesta:200", (string)respuesta["respuesta"]);
        }

        [Fact]
        public void Reenvio_RespuestaConComillasEscapadas()
        {
            // the partner's reply holds a quoted word, so its JSON text carries \"
            string ruta = "/reenvio/" + Unico("r");
            Assert.True(m_sitio.Cliente.PutAsync("http://127.0.0.1:8093/_respuesta" + ruta, new StringContent("{\"state\":true,\"message\":\"OT \\\"7\\\" recibida\"}")).Result.IsSuccessStatusCode);
            string json = Path.Combine(Sitio.Raiz, "var", Unico("reenvio") + ".json");
            File.WriteAllText(json, "{}");
            // a partner that cannot be reached (nothing listens on port 1) gets its error entry and the batch goes on
            m_sitio.Sql($"insert into seg_registroPeticion (id_usuario, url, rutaJSON, reenviar, esExitosa) values (1, 'http://127.0.0.1:1{ruta}', '{json}', 1, 0);");
            // last_insert_id() in the same Sql call returns the id of the row just inserted, the
            // one aimed at the helper server.
            string id = m_sitio.Sql($"insert into seg_registroPeticion (id_usuario, url, rutaJSON, reenviar, esExitosa) values (1, 'http://127.0.0.1:8093{ruta}', '{json}', 1, 0); select last_insert_id();");
            var respuestas = (JArray)m_sitio.Enviar("GET", "api/util/reenvio", null, Sitio.Basic()).Json;
            Assert.Contains("recibida", (string)respuestas.Single(x => (string)x["id_peticion"] == id)["respuesta"]);
            // The unreachable row is matched by url, and its entry carries an error instead of
            // stopping the loop.
            Assert.NotNull(respuestas.Single(x => (string)x["url"] == "http://127.0.0.1:1" + ruta)["error"]);
        }

        [Fact]
        public void DescargarArchivo_PedidaConElNombrePublicoDelSitio()
        {
            // the site's public name (a reserved one this machine cannot resolve), as a proxy passes it: the page still calls the site at urlAPI
            string llave = Unico("P") + ".txt";
            // The helper server returns these bytes for the key; the gen_archivo row below gives
            // the key as both name and code.
            Assert.True(m_sitio.Cliente.PutAsync("http://127.0.0.1:8094/click-brivinex/click/" + llave, new ByteArrayContent(Encoding.UTF8.GetBytes("bytes " + llave))).Result.IsSuccessStatusCode);
            string id = m_sitio.Sql($"insert into gen_archivo (archivo, archivo_codigo, tabla, idObjeto) values ('{llave}', '{llave}', 'doc_documento_ot', 0); select last_insert_id();");
            // Both query values are encrypted: id is the gen_archivo id, and t is "admin:"
            // followed by user 1's stored clave.
            var pedido = new HttpRequestMessage(HttpMethod.Get, m_sitio.Url + $"View/DescargarArchivo.aspx?id={Cifrar(id)}&t={Cifrar("admin:" + m_sitio.Sql("select clave from seg_usuario where id = 1"))}");
            // Overriding Host makes the site see its public name, while the connection still goes
            // to m_sitio.Url.
            pedido.Headers.Host = "brivinex.example";
            Assert.Equal("bytes " + llave, m_sitio.Cliente.SendAsync(pedido).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A download link value: Base64 of IV + AES-256-CBC under the SHA-256 of the setting llaveEnlaceArchivo, URL-encoded.</summary>
        private static string Cifrar(string texto)
        {
            // Aes.Create defaults to CBC with PKCS7 padding; the 32-byte SHA-256 digest makes it
            // AES-256, and the random 16-byte IV is prepended so the reader can split it off.
            // Base64 can contain '+', '/' and '=', hence the escaping.
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("brivinex-enlace-archivo-local"));
                byte[] datos = Encoding.UTF8.GetBytes(texto);
                return Uri.EscapeDataString(Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(datos, 0, datos.Length)).ToArray()));
            }
        }

        [Fact]
        public void ComprimirLogs_ArchivaLosLogsPosterioresALaFecha()
        {
            // This call writes a log file under plantillas/logs/f_recursosXArchivo; the newest one
            // is taken as the file to be archived.
            m_sitio.Enviar("GET", "api/util/recursos/res_mensajes", null, Sitio.Basic());
            string log = Directory.GetFiles(Path.Combine(m_str_sitio, "plantillas", "logs", "f_recursosXArchivo")).OrderBy(f => File.GetLastWriteTimeUtc(f)).Last();
            // the archive is named by the minute: clear earlier archives so a run within the same minute can write it
            Directory.CreateDirectory(Path.Combine(m_str_sitio, "plantillas", "ziplogs"));
            foreach (string anterior in Directory.GetFiles(Path.Combine(m_str_sitio, "plantillas", "ziplogs"), "*.zip"))
                File.Delete(anterior);
            // Passes yesterday as yyyy-MM-dd, so today's log is newer than the date and gets
            // archived; a success gives an empty body.
            var r = m_sitio.Enviar("GET", "api/util/comprimirLogs/" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), null, Sitio.Basic());
            Assert.Equal("", r.Texto);
            // Archiving moves the log: the original file must be gone.
            Assert.False(File.Exists(log));
            string zip = Directory.GetFiles(Path.Combine(m_str_sitio, "plantillas", "ziplogs"), "*.zip").OrderBy(f => File.GetLastWriteTimeUtc(f)).Last();
            // Entry names may use backslashes and are normalized before comparing folder and file
            // name.
            using (var archivo = ZipFile.OpenRead(zip))
                Assert.Contains(archivo.Entries, e => e.FullName.Replace('\\', '/') == "f_recursosXArchivo/" + Path.GetFileName(log));
        }

        [Fact]
        public void EliminarTemp_BorraLosArchivosTemporales()
        {
            // A file in a subfolder and one at the top of temp; both must be deleted, while the
            // subfolder itself may remain.
            string carpeta = Path.Combine(m_str_sitio, "archivos", "temp", Unico("tmp"));
            Directory.CreateDirectory(carpeta);
            File.WriteAllText(Path.Combine(carpeta, "a.pdf"), "x");
            File.WriteAllText(Path.Combine(m_str_sitio, "archivos", "temp", Unico("b") + ".pdf"), "x");
            var r = m_sitio.Enviar("GET", "api/util/eliminarTemp", null, m_sitio.Token());
            Assert.Equal("", r.Texto);
            Assert.Empty(Directory.GetFiles(Path.Combine(m_str_sitio, "archivos", "temp")));
            Assert.Empty(Directory.GetFiles(carpeta));
        }

        [Fact]
        public void Errores_RecursoDesconocidoYAdjuntoSinTablaValida()
        {
            // An unknown key and an unknown resource file both give 401; the key's name is echoed
            // in descripcion.
            var llave = m_sitio.Enviar("GET", "api/util/recursos/res_mensajes/noExiste", null, Sitio.Basic());
            Assert.Equal(401, (int)llave.Json["respuesta"]);
            Assert.Contains("noExiste", (string)llave.Json["descripcion"]);
            var archivo = m_sitio.Enviar("GET", "api/util/recursos/noExiste", null, Sitio.Basic());
            Assert.Equal(401, (int)archivo.Json["respuesta"]);
            // A non-numeric id in the list route or in the attachment body gives 402, inside an
            // array like the normal reply.
            var id = m_sitio.Enviar("GET", "api/util/adjuntos/doc_documento_ot/x", null, Sitio.Basic());
            Assert.Equal(402, (int)id.Json[0]["respuesta"]);
            var adjunto = m_sitio.Enviar("POST", "api/util/adjunto", new JObject { { "doc_documento_ot", new JArray(new JObject { { "id", "x" } }) } }, m_sitio.Token());
            Assert.Equal(402, (int)adjunto.Json[0]["respuesta"]);
        }
    }
}
