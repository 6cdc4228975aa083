/*
 * Runs the report jobs of api/util end to end through the shared Sitio fixture. It covers the
 * single-document and general PDFs, the per-user bulk zip, the background bulk download polled by
 * key, and the error replies. Each test first calls Datos to get a fresh report code and three
 * OTs. The bulk tests send requests as a user made by Usuario. In finally, they deactivate that
 * user's reporteMasivo rows in seg_registroPeticion, because such a row makes the endpoint refuse
 * other users' bulk runs. The "sitio" collection shares one fixture across test classes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Utilitario
{
    /// <summary>The report jobs of api/util, against the info_sammWeb stand-in (it writes the PDFs into archivos\temp).</summary>
    [Collection("sitio")]
    public class ReportesPdfTests
    {
        /// <summary>
        /// Fixture supplied by the xUnit collection; every HTTP call (Enviar), SQL statement (Sql)
        /// and token comes from it.
        /// </summary>
        private readonly Sitio m_sitio;
        /// <summary>
        /// Site folder on disk; relative paths the server returns (the "detalle" folder, temp zips)
        /// are joined to it to inspect what it wrote.
        /// </summary>
        private static readonly string m_str_sitio = Path.Combine(Sitio.Raiz, "src", "BRIVINEX");
        public ReportesPdfTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Appends the first 8 hex digits of a new Guid, so codes, users and file names from
        /// repeated runs do not collide.
        /// </summary>
        private static string Unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>A report code and three OTs made by api/docs/ot (of a subtype and state of their own, numbered 1 to 3).</summary>
        private string Datos(out int[] ids)
        {
            // The subtype code is reused as name, code and prefix of the subtype and as the state
            // code, both under id_tipoDocumento 2; the POST below refers to them by that code.
            string codigo = Unico("RPT"), subtipo = Unico("M");
            m_sitio.Sql($"insert into rep_reporte (reporte, reporte_codigo) values ('Orden de trabajo', '{codigo}');"
                + $"insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, subtipoDocumento_codigo, prefijo) values (2, '{subtipo}', '{subtipo}', '{subtipo}');"
                + $"insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento_codigo) values (2, '{subtipo}');");
            string token = m_sitio.Token();
            // Three sequential POSTs, one OT each; the reply is an array and Json[0]["id"] is cast
            // to int, so ids[0], ids[1], ids[2] follow creation order.
            ids = Enumerable.Range(0, 3).Select(i => (int)m_sitio.Enviar("POST", "api/docs/ot", new JObject { { "doc_documento_ot", new JArray(
                new JObject { { "subtipodocumento", subtipo }, { "estadotipodocumento", subtipo } }) } }, token).Json[0]["id"]).ToArray();
            return codigo;
        }

        /// <summary>
        /// Creates a user with password "c" using the admin token; the name "Nombre " + usuario is
        /// what the blocking test looks for in the refusal text.
        /// </summary>
        private string Usuario()
        {
            string usuario = Unico("rep");
            m_sitio.Enviar("POST", "api/seg/usuario", new JObject { { "seg_usuario", new JArray(new JObject { { "usuario", usuario }, { "clave", "c" }, { "nombre", "Nombre " + usuario } }) } }, m_sitio.Token());
            return usuario;
        }

        /// <summary>
        /// Request body naming the report and a single campoReporte pair, campo "id" with the
        /// document id.
        /// </summary>
        private static JObject Pedido(string codigo, int id) { return new JObject { { "reporte_codigo", codigo }, { "campoReporte", new JArray(new JObject { { "campo", "id" }, { "valor", id } }) } }; }

        /// <summary>
        /// Bulk request: the id 0 in campoReporte stays unused as a filter, and tabla plus the
        /// URL-escaped filter choose the rows. For example, "id = 5" is sent as "id%20%3D%205".
        /// </summary>
        private static JObject PedidoMasivo(string codigo, string filtro)
        {
            var pedido = Pedido(codigo, 0);
            pedido.Add("tabla", "doc_documento_ot");
            pedido.Add("filtro", Uri.EscapeDataString(filtro));
            pedido.Add("nombreUsuario", "prueba");
            return pedido;
        }

        [Fact]
        public void DocumentoPdf_DevuelveElReporteDelDocumento()
        {
            string codigo = Datos(out int[] ids);
            var r = m_sitio.Enviar("POST", "api/util/documentopdf", Pedido(codigo, ids[0]), Sitio.Basic());
            // The base64 PDF is read as ASCII, so the header and the "id: N" text can be matched
            // directly in the bytes.
            string pdf = Encoding.ASCII.GetString(Convert.FromBase64String((string)r.Json["base64"]));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("id: " + ids[0], pdf);
            // Takes the name up to and including its last underscore. For example, "x_42_123.pdf"
            // becomes "x_42_", which must end with "_42_".
            Assert.EndsWith("_" + ids[0] + "_", ((string)r.Json["nombre"]).Substring(0, ((string)r.Json["nombre"]).LastIndexOf('_') + 1));
        }

        [Fact]
        public void ReportePdf_DevuelveElReporteGeneral()
        {
            string codigo = Datos(out int[] ids);
            var r = m_sitio.Enviar("POST", "api/util/reportepdf", Pedido(codigo, ids[1]), Sitio.Basic());
            // The general report's file name starts with "reporte_", the code and "_1_", and its
            // body prints the report code in quotes.
            Assert.StartsWith("reporte_" + codigo + "_1_", (string)r.Json["nombre"]);
            Assert.Contains("reporte_codigo: \"" + codigo + "\"", Encoding.ASCII.GetString(Convert.FromBase64String((string)r.Json["base64"])));
        }

        [Fact]
        public void DocumentoMasivoZip_CopiaLosReportesYGuardaElAvance()
        {
            string codigo = Datos(out int[] ids);
            string usuario = Usuario();
            try
            {
                // The filter selects ids[1] and ids[2] but not ids[0]; authenticating as the new
                // user ties the progress row to that user.
                var r = m_sitio.Enviar("POST", "api/util/documentoMasivoZip", PedidoMasivo(codigo, $"id > {ids[0]} and id <= {ids[2]}"), Sitio.Basic(usuario, "c"));
                Assert.Equal("0", (string)r.Json["resultado"]);
                Assert.EndsWith(".zip", (string)r.Json["descarga"]);
                // "detalle" is a relative folder with backslashes and a leading dot. For example,
                // ".\archivos\temp\x" becomes "archivos/temp/x" before it is joined to the site
                // folder.
                string carpeta = Path.Combine(m_str_sitio, ((string)r.Json["detalle"]).Replace('\\', '/').TrimStart('.', '/'));
                var pdfs = Directory.GetFiles(carpeta, "*.pdf").Select(Path.GetFileName).ToList();
                Assert.Contains(pdfs, f => f.StartsWith("reporte_") && f.Contains("_" + ids[1] + "_"));
                Assert.Contains(pdfs, f => f.Contains("_" + ids[2] + "_"));
                Assert.DoesNotContain(pdfs, f => f.Contains("_" + ids[0] + "_"));
                // The progress row keeps the last id processed (ids[2]) and the application
                // APIREPAMASIVO; Sql returns columns separated by tabs.
                Assert.Equal(ids[2] + "\tAPIREPAMASIVO", m_sitio.Sql("select p.registroPeticion, p.aplicacion from seg_registroPeticion p join seg_usuario u on u.id = p.id_usuario"
                    + $" where p.registroPeticion_codigo = 'reporteMasivo' and u.usuario = '{usuario}'"));
            }
            finally
            {
                m_sitio.Sql($"update seg_registroPeticion set active = 0 where registroPeticion_codigo = 'reporteMasivo' and id_usuario = (select id from seg_usuario where usuario = '{usuario}')");
            }
        }

        [Fact]
        public void DocumentoMasivoZip_CodigoDeReporteConGuion()
        {
            string codigo = Datos(out int[] ids), conGuion = "OT-" + codigo;
            // After the report code gets a hyphen, the file name uses the report's numeric id
            // instead of the code, so that id is read back here.
            string reporte = m_sitio.Sql($"update rep_reporte set reporte_codigo = '{conGuion}' where reporte_codigo = '{codigo}'; select id from rep_reporte where reporte_codigo = '{conGuion}'");
            string usuario = Usuario();
            try
            {
                var r = m_sitio.Enviar("POST", "api/util/documentoMasivoZip", PedidoMasivo(conGuion, $"id = {ids[0]}"), Sitio.Basic(usuario, "c"));
                Assert.Contains(Directory.GetFiles(Path.Combine(m_str_sitio, ((string)r.Json["detalle"]).Replace('\\', '/').TrimStart('.', '/')), "*.pdf"), f => Path.GetFileName(f).StartsWith("reporte_" + reporte + "_" + ids[0] + "_"));
            }
            finally
            {
                m_sitio.Sql($"update seg_registroPeticion set active = 0 where registroPeticion_codigo = 'reporteMasivo' and id_usuario = (select id from seg_usuario where usuario = '{usuario}')");
            }
        }

        [Fact]
        public void ReporteMasivo_OtroUsuarioConReporteEnCursoLoImpide()
        {
            string codigo = Datos(out int[] ids);
            string primero = Usuario(), segundo = Usuario();
            try
            {
                // The first user's run leaves its reporteMasivo row active until finally, so the
                // second user's request meets it.
                m_sitio.Enviar("POST", "api/util/documentoMasivoZip", PedidoMasivo(codigo, $"id = {ids[0]}"), Sitio.Basic(primero, "c"));
                var r = m_sitio.Enviar("POST", "api/util/documentoMasivoZip", PedidoMasivo(codigo, $"id = {ids[1]}"), Sitio.Basic(segundo, "c"));
                // A refusal still has resultado "0", but detalle names the first user and no
                // descarga link is given.
                Assert.Equal("0", (string)r.Json["resultado"]);
                Assert.Contains("Nombre " + primero, (string)r.Json["detalle"]);
                Assert.Null(r.Json["descarga"]);
            }
            finally
            {
                m_sitio.Sql($"update seg_registroPeticion set active = 0 where registroPeticion_codigo = 'reporteMasivo' and id_usuario in (select id from seg_usuario where usuario in ('{primero}', '{segundo}'))");
            }
        }

        [Fact]
        public void DescargaMasiva_TerminaEnUnZipConLosReportesYSuEstadoLoDice()
        {
            string codigo = Datos(out int[] ids);
            string sesion = Unico("ses");
            // Inserts a session row whose code is then sent as the password of "token@admin" in
            // the Basic header.
            m_sitio.Sql($"insert into seg_sesion (sesion, eid, id_usuario_creo) values ('{sesion}', '01', 1)");
            var r = m_sitio.Enviar("POST", "api/util/descargaMasiva", PedidoMasivo(codigo, $"id in ({ids[0]}, {ids[2]})"), Sitio.Basic("token@admin", sesion));
            // The background job answers at once with resultado "2" and a keyGen used to poll its
            // status.
            Assert.Equal("2", (string)r.Json["resultado"]);
            string llave = (string)r.Json["keyGen"];
            JToken estado = null;
            // Polls once a second, up to 60 times, until descarga is no longer null; if it never
            // fills, the assertions below fail.
            for (int i = 0; i < 60 && (estado == null || estado["descarga"].Type == JTokenType.Null); i++)
            {
                Thread.Sleep(1000);
                estado = m_sitio.Enviar("GET", "api/util/estadoDescarga/" + llave, null, Sitio.Basic()).Json;
            }
            Assert.EndsWith("archivos/temp/" + llave + ".zip", (string)estado["descarga"]);
            Assert.Equal("2", (string)estado["resultado"]);
            // The finished zip lies in archivos/temp under the keyGen name and holds both selected
            // PDFs plus log.xml.
            using (var zip = ZipFile.OpenRead(Path.Combine(m_str_sitio, "archivos", "temp", llave + ".zip")))
            {
                var nombres = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains(nombres, n => n.Contains("_" + ids[0] + "_") && n.EndsWith(".pdf"));
                Assert.Contains(nombres, n => n.Contains("_" + ids[2] + "_") && n.EndsWith(".pdf"));
                Assert.Contains("log.xml", nombres);
            }
        }

        [Fact]
        public void Errores_CamposFaltantesYTablaDesconocida()
        {
            // A body without campoReporte gives 400 and names the field; an unknown table gives
            // 402 and names the table.
            var sinCampo = m_sitio.Enviar("POST", "api/util/documentopdf", new JObject { { "reporte_codigo", "X" } }, Sitio.Basic());
            Assert.Equal(400, (int)sinCampo.Json["respuesta"]);
            Assert.Contains("campoReporte", (string)sinCampo.Json["descripcion"]);
            var pedido = PedidoMasivo("X", "");
            pedido["tabla"] = "tablaquenoexiste";
            var tabla = m_sitio.Enviar("POST", "api/util/descargaMasiva", pedido, Sitio.Basic());
            Assert.Equal(402, (int)tabla.Json["respuesta"]);
            Assert.Contains("tablaquenoexiste", (string)tabla.Json["descripcion"]);
            // Polling a key that was never issued returns a null descarga rather than an error.
            Assert.Null(m_sitio.Enviar("GET", "api/util/estadoDescarga/noExiste", null, Sitio.Basic()).Json["descarga"].ToObject<string>());
        }
    }
}
