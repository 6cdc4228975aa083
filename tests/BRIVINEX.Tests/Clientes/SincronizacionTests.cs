using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Clientes
{
    /// <summary>api/syn: documents go from the database to the partner stand-in (stubs/socios, 127.0.0.1:8093)
    /// or to the SharePoint stand-in folder (var/sharepoint), and the answers update the rows.</summary>
    [Collection("sitio")]
    public class SincronizacionTests
    {
        /// <summary>
        /// Base URL of the listener; every urlConsumir and authentication URL below points here,
        /// except the port-1 URL used to make a send fail.
        /// </summary>
        private const string Socio = "http://127.0.0.1:8093";
        private readonly Sitio m_sitio;
        public SincronizacionTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Ten hex characters of a new GUID, used as a suffix in codes, user names and listener
        /// paths so repeated runs do not collide.
        /// </summary>
        private static string Unico() => Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Appends select last_insert_id(), so the text Sql returns is the id of the last row
        /// inserted by the batch; with several inserts it is the last one's id, which Documento
        /// depends on.
        /// </summary>
        private int Id(string sql) => int.Parse(m_sitio.Sql(sql + "; select last_insert_id();"));
        /// <summary>
        /// Creates a state of document type 2 whose name and code are both the given code, and
        /// returns its id.
        /// </summary>
        private int Estado(string codigo) => Id($"insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo) values (2, '{codigo}', '{codigo}')");
        /// <summary>
        /// Inserts a fresh OT subtype and then a document that uses it through last_insert_id(), so
        /// every document gets its own subtype; prefix OT and number 77 are fixed, which is why
        /// tests expect "OT77" and "77".
        /// </summary>
        private int Documento(string codigo, int estado) => Id($@"insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, subtipoDocumento_codigo, prefijo) values (2, 'OT', 'OT', 'OT');
            insert into doc_documento (documento_codigo, id_estadoTipoDocumento, id_subtipoDocumento, prefijo, documento_numero) values ('{codigo}', {estado}, last_insert_id(), 'OT', 77)");

        /// <summary>
        /// Returns the requests the listener recorded for one path as a JSON array; tests read
        /// cuerpo, headers, metodo and id from each entry. It blocks on .Result.
        /// </summary>
        private static JArray Recibidos(string ruta)
        {
            using (var cliente = new HttpClient())
                return JArray.Parse(cliente.GetStringAsync(Socio + "/_recibidos?ruta=" + Uri.EscapeDataString(ruta)).Result);
        }

        /// <summary>A partner with token authentication, a root point "cambioestado" on doc_documento whose URL takes the
        /// document code, and the states: por enviar (role 0), enviado (1), fallido (2).</summary>
        private (int punto, int porEnviar, int enviado, string u) Socio_(string codigoPunto = "cambioestado", string condicion = null)
        {
            string u = Unico();
            // The failed state is only linked to the point as role 2; it is not returned and no
            // test reads it back.
            int porEnviar = Estado("PE" + u), enviado = Estado("EN" + u), fallido = Estado("FA" + u);
            // Authentication type 2 with urlAutenticacion at /auth; the first test shows that
            // afterwards the token column holds the Authorization header that was sent.
            int sistema = Id($"insert into syn_sistemaIntegrar (sistemaIntegrar, sistemaIntegrar_codigo, usuario, clave, urlAutenticacion, id_tipoAutenticacion) values ('Socio', 'socio', 'u{u}', 'c', '{Socio}/auth', 2)");
            // The URL carries a literal {codigo} placeholder (doubled braces in the interpolated
            // string), which the first test sees replaced by the document code; the condition is
            // stored null or quoted with single quotes doubled.
            int punto = Id($"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal, condicion, urlConsumir, metodo) values (0, 'documento', '{codigoPunto}', {sistema}, 'doc_documento', {(condicion == null ? "null" : "'" + condicion.Replace("'", "''") + "'")}, '{Socio}/socio/{u}/{{codigo}}', 'POST')");
            // idSamm is the key field (esLlave 1) read from id; prefijoNumero reads a
            // slash-separated pair, so prefix OT and number 77 give "OT77". The expected bodies
            // still hold a single codigo key next to the extra tipoDato 6 row with orden 0.
            m_sitio.Sql($@"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, tipoDato, orden, esLlave) values
                ({punto}, 'idSamm', 'id', 0, 1, 1), ({punto}, 'codigo', 'documento_codigo', 0, 2, 0), ({punto}, 'codigo', 'documento_codigo', 6, 0, 0),
                ({punto}, 'prefijoNumero', 'prefijo/documento_numero', 0, 3, 0);
                insert into syn_puntoIntegracion_estadoTipoDocumento (id_puntoIntegracion, idRolEstado, id_estadoTipoDocumento) values
                ({punto}, 0, {porEnviar}), ({punto}, 1, {enviado}), ({punto}, 2, {fallido});");
            // Returns the point, the two states tests check and the suffix used in paths and
            // codes.
            return (punto, porEnviar, enviado, u);
        }

        /// <summary>
        /// One call carries a valid item and one naming point 987654, which does not exist; each
        /// item gets its own rta in a single 200 response, so the bad item does not stop the good
        /// one.
        /// </summary>
        [Fact]
        public void Sincronizar_EnviaElDocumentoAlSocioConSuTokenYLaRespuestaCambiaSuEstado()
        {
            var s = Socio_();
            int doc = Documento("D" + s.u, s.porEnviar);

            var r = m_sitio.Enviar("POST", "api/syn/sincronizar", new JArray(
                new JObject { { "idObjeto", doc }, { "id_puntoIntegracion", s.punto } },
                new JObject { { "idObjeto", doc }, { "id_puntoIntegracion", 987654 } }), Sitio.Basic());

            Assert.Equal(HttpStatusCode.OK, r.Estado);
            Assert.Equal("OK", (string)r.Json[0]["rta"]);
            Assert.Equal("error|No existe el punto de integración con id = 987654", (string)r.Json[1]["rta"]);
            // Single() fails if the document was posted more than once to its code's path.
            var recibido = Recibidos($"/socio/{s.u}/D{s.u}").Single();
            Assert.Equal(new JObject { { "idSamm", doc.ToString() }, { "codigo", "D" + s.u }, { "prefijoNumero", "OT77" } }, recibido["cuerpo"]);
            string token = m_sitio.Sql($"select token from syn_sistemaIntegrar where usuario = 'u{s.u}'");
            // The token column holds a JSON object; its Authorization value must equal the header
            // the listener recorded.
            Assert.Equal((string)recibido["headers"]["Authorization"], (string)JObject.Parse(token)["Authorization"]);
            // A successful send moves the document from the role-0 state to the role-1 state.
            Assert.Equal(s.enviado.ToString(), m_sitio.Sql($"select id_estadoTipoDocumento from doc_documento where id = {doc}"));
            // The history row for the new state keeps a message containing "recibido".
            Assert.Contains("recibido", m_sitio.Sql($"select mensaje from doc_documento_estadoTipoDocumento where id_documento = {doc} and id_estadoTipoDocumento = {s.enviado}"));
        }

        [Fact]
        public void Sincronizar_EnviaCadaValorConElTipoDeSuColumnaYUnNuloComoTextoVacio()
        {
            var s = Socio_();
            // Two more body fields, both tipoDato 0: enTaller and fecha_ff, which Documento never
            // fills. The test expects enTaller as JSON false and the null fecha_ff as "", so the
            // column's type, not tipoDato, decides the value.
            m_sitio.Sql($"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, tipoDato, orden) values ({s.punto}, 'enTaller', 'enTaller', 0, 4), ({s.punto}, 'cierre', 'fecha_ff', 0, 5)");
            int doc = Documento("V" + s.u, s.porEnviar);

            var r = m_sitio.Enviar("POST", "api/syn/sincronizar", new JArray(new JObject { { "idObjeto", doc }, { "id_puntoIntegracion", s.punto } }), Sitio.Basic());

            Assert.Equal("OK", (string)r.Json[0]["rta"]);
            var cuerpo = Recibidos($"/socio/{s.u}/V{s.u}").Single()["cuerpo"];
            Assert.Equal("false", cuerpo["enTaller"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("\"\"", cuerpo["cierre"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void SincronizarPorCodigo_CorreCadaPuntoDelCodigoParaCadaIdYRespetaSuCondicion()
        {
            string codigo = "cod" + Unico();
            // The point's code is unique, so only this point runs for it; its condition lets the
            // SI document through and stops the NO one.
            var s = Socio_(codigo, "documento_codigo like 'SI%'");
            int si = Documento("SI" + s.u, s.porEnviar), no = Documento("NO" + s.u, s.porEnviar);

            // The body here is a bare array of document ids; the answers come back in the same
            // order.
            var r = m_sitio.Enviar("POST", "api/syn/sincronizar/" + codigo, new JArray(si, no), Sitio.Basic());

            Assert.Equal(HttpStatusCode.OK, r.Estado);
            // The blocked id gets an error naming the point id, and nothing is sent for it.
            Assert.Equal(new[] { "OK", $"error|El punto de integración con id = {s.punto} no cumple con las condiciones configuradas" }, r.Json.Select(x => (string)x["rta"]));
            Assert.Single(Recibidos($"/socio/{s.u}/SI{s.u}"));
            Assert.Empty(Recibidos($"/socio/{s.u}/NO{s.u}"));
            // An unknown point code yields an empty array rather than an error.
            Assert.Equal("[]", m_sitio.Enviar("POST", "api/syn/sincronizar/noexiste" + codigo, new JArray(si), Sitio.Basic()).Texto);
        }

        [Fact]
        public void SincronizarDocumentos_EnviaLosDocumentosEnEstadoPorEnviar()
        {
            var s = Socio_();
            int doc = Documento("P" + s.u, s.porEnviar);

            // No body: the endpoint collects documents sitting in a point's role-0 state. Other
            // tests' pending documents may be sent too, which is why the asserts use Contains.
            var r = m_sitio.Enviar("POST", "api/syn/sincronizarDocumentos", null, Sitio.Basic());

            // This endpoint wraps its results as respuesta 200 plus a datos list of id_documento,
            // id_puntoIntegracion and rta.
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.Contains(r.Json["datos"], d => (int)d["id_documento"] == doc && (int)d["id_puntoIntegracion"] == s.punto && (string)d["rta"] == "OK");
            Assert.Single(Recibidos($"/socio/{s.u}/P{s.u}"));
            Assert.Equal(s.enviado.ToString(), m_sitio.Sql($"select id_estadoTipoDocumento from doc_documento where id = {doc}"));
        }

        [Fact]
        public void Estado_SELVIROGuardaAutorizacionYCasoYUnaOTRepetidaTomaLosDelCasoExistente()
        {
            string u = Unico();
            // Takes the lowest existing type-2 state that is not NUEXITOSO, so both documents
            // start outside the state the call should set.
            int tipo2 = int.Parse(m_sitio.Sql("select min(id) from doc_estadoTipoDocumento where id_tipoDocumento = 2 and estadoTipoDocumento_codigo <> 'NUEXITOSO'"));
            // Both SELVIRO tests create a system with this same name and code and no user or
            // password.
            int sistema = Id("insert into syn_sistemaIntegrar (sistemaIntegrar, sistemaIntegrar_codigo) values ('SELVIRO', 'AsistenciaWelvelio_SELVIRO')");
            int punto = Id($"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal, urlConsumir, metodo) values (0, 'garantia', 'g', {sistema}, 'doc_documento', '{Socio}/selviro/{u}', 'POST')");
            int hijo = Id($"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal) values ({punto}, 'detalleGarantia', 'g', {sistema}, 'doc_documento')");
            m_sitio.Sql($@"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, valorXDefecto, tipoDato, orden) values
                ({punto}, 'numeroOT', 'documento_codigo', null, 0, 1), ({hijo}, 'tipo', null, 'GARANTIA', 0, 1), ({hijo}, 'numero', 'documento_numero', null, 0, 2)");
            // Both documents share the code OT+u, which is the repeated OT of the test name.
            int primero = Documento("OT" + u, tipo2), segundo = Documento("OT" + u, tipo2);

            var r = m_sitio.Enviar("POST", "api/syn/estado", new JArray(
                new JObject { { "id_documento", primero }, { "id_puntoIntegracion", punto } },
                new JObject { { "id_documento", segundo }, { "id_puntoIntegracion", punto } }), Sitio.Basic());

            Assert.Equal(new[] { "OK", "OK" }, r.Json.Select(x => (string)x["rta"]));
            var enviados = Recibidos("/selviro/" + u);
            Assert.Equal(2, enviados.Count);
            // The body is an array holding one object, with the number sent as the text "77".
            Assert.Equal(new JArray(new JObject { { "numeroOT", "OT" + u }, { "detalleGarantia", new JObject { { "tipo", "GARANTIA" }, { "numero", "77" } } } }), enviados[0]["cuerpo"]);
            // The new code is built from the id the listener gave the first request; for example
            // id 3 gives "7003-5003". Both documents end with that code and state NUEXITOSO.
            string codigo = $"{7000 + (int)enviados[0]["id"]}-{5000 + (int)enviados[0]["id"]}";
            Assert.Equal($"{codigo}\tNUEXITOSO\n{codigo}\tNUEXITOSO", m_sitio.Sql($"select d.documento_codigo, e.estadoTipoDocumento_codigo from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where d.id in ({primero}, {segundo}) order by d.id"));
            // the state change keeps SELVIRO's reply in the history's notas, which otSELVIRO reads: the case, or the message of code 985
            Func<int, string> caso = ot => (string)m_sitio.Enviar("GET", "api/cli/ingresoCall/otSELVIRO/" + ot, null, m_sitio.Token()).Json["descripcion"];
            // The first OT reads back the case number, 5000 plus the listener id.
            Assert.Equal((5000 + (int)enviados[0]["id"]).ToString(), caso(primero));
            // The second OT gets the message naming the existing case; the double space is part of
            // the matched text.
            Assert.StartsWith("Error actualizando el numero de OT, ya se encuentra un  caso: " + (5000 + (int)enviados[0]["id"]), caso(segundo));
        }

        [Fact]
        public async Task Estado_SELVIROLeeSuRespuestaEnvueltaEnTextoYUnEnvioFallidoDejaElCasoEnFALLOCSIAB()
        {
            string u = Unico();
            int sistema = Id("insert into syn_sistemaIntegrar (sistemaIntegrar, sistemaIntegrar_codigo) values ('SELVIRO', 'AsistenciaWelvelio_SELVIRO')");
            // a guarantee has one child point, a case four
            Func<string, string, string[], int> punto = (raiz, url, hijos) =>
            {
                // Root point named raiz with one numeroOT field; its urlConsumir decides where the
                // send goes.
                int id = Id($"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal, urlConsumir, metodo) values (0, '{raiz}', 'g', {sistema}, 'doc_documento', '{url}', 'POST')");
                m_sitio.Sql($"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, orden) values ({id}, 'numeroOT', 'documento_codigo', 1)");
                // Each child point and its numero field go in one batch, so last_insert_id() links
                // the field to that child.
                foreach (string hijo in hijos)
                    m_sitio.Sql($@"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal) values ({id}, '{hijo}', 'g', {sistema}, 'doc_documento');
                        insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, orden) values (last_insert_id(), 'numero', 'documento_numero', 1)");
                return id;
            };
            // the service wraps its JSON in text; nothing listens on port 1, so that send fails
            int garantia = punto("garantia", $"{Socio}/casos/{u}", new[] { "detalleGarantia" }), caso = punto("caso", "http://127.0.0.1:1/selviro", new[] { "casos", "ot", "eficiencia", "lineas" });
            // The JSON array sits inside a string element, and the test expects it parsed out:
            // numAutorizacion 71 and numCaso 51 become the code "71-51".
            await Responder($"/casos/{u}", "<string xmlns=\"http://tempuri.org/\">[{\"code\":\"200\",\"numCaso\":\"51\",\"servicios\":[{\"numAutorizacion\":\"71\"}]}]</string>");
            int estado = Estado("S" + u);
            int primero = Documento("G" + u, estado), segundo = Documento("K" + u, estado);

            var r = m_sitio.Enviar("POST", "api/syn/estado", new JArray(
                new JObject { { "id_documento", primero }, { "id_puntoIntegracion", garantia } },
                new JObject { { "id_documento", segundo }, { "id_puntoIntegracion", caso } }), Sitio.Basic());

            // Both items answer OK even though the second send cannot connect; the failure shows
            // only as state FALLOCSIAB, with the code K+u left unchanged.
            Assert.Equal(new[] { "OK", "OK" }, r.Json.Select(x => (string)x["rta"]));
            Assert.Equal($"71-51\tNUEXITOSO\nK{u}\tFALLOCSIAB", m_sitio.Sql($"select d.documento_codigo, e.estadoTipoDocumento_codigo from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where d.id in ({primero}, {segundo}) order by d.id"));
        }

        [Fact]
        public void Estado_SharePointActualizaElItemDeLaListaYAlFinalizarLeAdjuntaLosArchivosDeLaOT()
        {
            string u = Unico(), lista = "Lista" + u;
            int estado = Estado("FIN" + u);
            // The system code here is what points this test's endpoint call at a list folder
            // instead of an HTTP send.
            int sistema = Id("insert into syn_sistemaIntegrar (sistemaIntegrar, sistemaIntegrar_codigo, usuario, clave) values ('Claro', 'asistenciawelvelio_claro', 'sp@claro', 'secreto')");
            // The point name is the list name. The test expects the list folder to be named after
            // urlConsumir without its scheme and with slashes turned to underscores.
            int punto = Id($"insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal, urlConsumir) values (0, '{lista}', 'claro', {sistema}, 'doc_documento', 'https://claro.sharepoint.local/sites/{u}')");
            // estado has no column and always takes the default FINALIZADO EJECUTADO; ID matches
            // items by document code.
            m_sitio.Sql($@"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, valorXDefecto, tipoDato, orden) values
                ({punto}, 'ID', 'documento_codigo', null, 0, 1), ({punto}, 'estado', null, 'FINALIZADO EJECUTADO', 0, 2), ({punto}, 'numero', 'documento_numero', null, 0, 3)");
            int ot = Documento("C" + u, estado);
            // A history row in the document's state with motive 1014, dated a minute back, plus an
            // attachment record for table doc_documento_ot whose file is written below.
            m_sitio.Sql($@"insert into doc_documento_estadoTipoDocumento (id_documento, id_estadoTipoDocumento, id_motivoestado, fecha_creo) values ({ot}, {estado}, 1014, now() - interval 1 minute);
                insert into gen_archivo (archivo, tabla, idObjeto, id_tipoArchivo) values ('acta.pdf', 'doc_documento_ot', {ot}, 0)");
            string carpetaOT = Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "archivos", "doc_documento_ot", ot.ToString());
            Directory.CreateDirectory(carpetaOT);
            // Four fixed bytes, compared byte for byte with the copy at the end.
            File.WriteAllBytes(Path.Combine(carpetaOT, "acta.pdf"), new byte[] { 37, 80, 68, 70 });
            string carpetaLista = Path.Combine(Sitio.Raiz, "var", "sharepoint", "claro.sharepoint.local_sites_" + u, lista);
            Directory.CreateDirectory(carpetaLista);
            // An existing item file 7.json whose ID equals the document code; the call must update
            // this file in place rather than add a new item.
            File.WriteAllText(Path.Combine(carpetaLista, "7.json"), new JObject { { "ID", "C" + u }, { "estado", "NUEVO" } }.ToString());
            // The finally deletes only the OT folder; the list folder stays behind.
            try
            {
                var r = m_sitio.Enviar("POST", "api/syn/estado", new JArray(new JObject { { "id_documento", ot }, { "id_puntoIntegracion", punto } }), Sitio.Basic());

                Assert.Equal("OK", (string)r.Json[0]["rta"]);
                var item = JObject.Parse(File.ReadAllText(Path.Combine(carpetaLista, "7.json")));
                Assert.Equal("FINALIZADO EJECUTADO", (string)item["estado"]);
                // numero is stored as a JSON number, not text.
                Assert.Equal(77, (int)item["numero"]);
                // Attachments are copied into a folder named after the item file, 7_adjuntos.
                Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(Path.Combine(carpetaLista, "7_adjuntos", "acta.pdf")));
            }
            finally { Directory.Delete(carpetaOT, true); }
        }

        /// <summary>
        /// PUTs the reply text the listener returns on the next request to that path; a JObject is
        /// sent through ToString. It throws on a non-success status, so a test stops before making
        /// its call.
        /// </summary>
        private async Task Responder(string ruta, object respuesta)
        {
            using (var cliente = new HttpClient())
                (await cliente.PutAsync($"{Socio}/_respuesta{ruta}", new StringContent(respuesta.ToString()))).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Each call adds a new system row whose name and code are both sistema, plus a GET root
        /// point with no fields and an optional tablaLocal; it returns the point id.
        /// </summary>
        private int PuntoLectura(string sistema, string codigo, string ruta, string tablaLocal = null) => Id($@"insert into syn_sistemaIntegrar (sistemaIntegrar, sistemaIntegrar_codigo) values ('{sistema}', '{sistema}');
            insert into syn_puntoIntegracion (id_puntoIntegracion, puntoIntegracion, puntoIntegracion_codigo, id_sistemaIntegrar, tablaLocal, urlConsumir, metodo) values (0, 'parametros', '{codigo}', last_insert_id(), {(tablaLocal == null ? "null" : "'" + tablaLocal + "'")}, '{Socio}{ruta}', 'GET')");

        [Fact]
        public async Task Sincronizar_LasRespuestasDelERPCreanOActualizanTercerosExistenciasYRepuestos()
        {
            string u = Unico();
            // Three read points, each under its own system row named taltavel, each with its own
            // listener path.
            int terceros = PuntoLectura("taltavel", "getterceros", $"/erp/{u}/terceros"), existencias = PuntoLectura("taltavel", "getcatalogobodega", $"/erp/{u}/bodega"),
                repuestos = PuntoLectura("taltavel", "getrepuestos", $"/erp/{u}/repuestos");
            // An existing third party with nit N2; the reply must update it rather than add a
            // second row.
            int existente = Id($"insert into ter_tercero (tercero_nit, tercero_nombreCorto) values ('N2{u}', 'Viejo')");
            await Responder($"/erp/{u}/terceros", new JObject { { "state", true }, { "data", new JArray(
                new JObject { { "terceroNit", "N1" + u }, { "terceroNombreCorto", "Nuevo" }, { "terceroCodigo", "T1" } },
                new JObject { { "terceroNit", "N2" + u }, { "terceroNombreCorto", "Renovado" } }) } });
            int catalogo = Id($"insert into cat_catalogo (catalogo, codigoInventario, id_subTipoCatalogo) values ('Bomba', 'B{u}', 1)");
            await Responder($"/erp/{u}/bodega", new JObject { { "state", true }, { "data", new JArray(new JObject { { "idCatalogo", catalogo.ToString() }, { "idBodega", "3" },
                { "catalogoBodega", "B" + u }, { "existencia", "12.5" }, { "costo", "4" }, { "existenciaMaxima", "20" }, { "existenciaMinima", "1" }, { "disponible", "10" }, { "enOrdenes", "0" }, { "reservado", "2.5" } }) } });
            await Responder($"/erp/{u}/repuestos", new JObject { { "state", true }, { "data", new JArray(new JObject { { "codigoInventario", "R" + u }, { "catalogo", "Filtro" }, { "idSubTipoCatalogo", 1 } }) } });

            // Read points take idObjeto 0, since they fetch data instead of sending a document.
            var r = m_sitio.Enviar("POST", "api/syn/sincronizar", new JArray(new[] { terceros, existencias, repuestos }.Select(p => new JObject { { "idObjeto", 0 }, { "id_puntoIntegracion", p } })), Sitio.Basic());

            Assert.Equal(new[] { "OK", "OK", "OK" }, r.Json.Select(x => (string)x["rta"]));
            // Read points use the GET method stored on the point.
            Assert.Equal("GET", (string)Recibidos($"/erp/{u}/terceros").Single()["metodo"]);
            Assert.Equal($"N1{u}\tNuevo\tT1\nN2{u}\tRenovado", m_sitio.Sql($"select tercero_nit, tercero_nombreCorto, tercero_codigo from ter_tercero where tercero_nit like 'N_{u}' order by tercero_nit"));
            // N2 keeps its original id, so the match on nit updated the row in place.
            Assert.Equal(existente.ToString(), m_sitio.Sql($"select id from ter_tercero where tercero_nit = 'N2{u}'"));
            Assert.Equal("3\t12.5000\t2.5000", m_sitio.Sql($"select id_bodega, existencia, reservado from cat_catalogo_bodega where id_catalogo = {catalogo}"));
            Assert.Equal("Filtro\t1", m_sitio.Sql($"select catalogo, id_subTipoCatalogo from cat_catalogo where codigoInventario = 'R{u}'"));
        }

        [Fact]
        public async Task Sincronizar_CiberCreaLasLuminariasYGuardaLosValoresDeSusAtributos()
        {
            string u = Unico();
            // A random serial, so leftover equipment from earlier runs cannot match the final
            // query.
            int numero = new Random().Next(100000, 999999);
            // Both points use tablaLocal doc_documento, so their fields read from the document
            // given as idObjeto.
            int todos = PuntoLectura("ciber", "get_all_equipos", $"/ciber/{u}/todos", "doc_documento"), detalle = PuntoLectura("ciber", "get_equipos_and_update_atributos", $"/ciber/{u}/detalle", "doc_documento");
            m_sitio.Sql($"insert into syn_campoIntegracion (id_puntoIntegracion, campoIntegracion, campoLocal, tipoDato, orden) values ({todos}, 'pagina', 'documento_numero', 0, 1), ({detalle}, 'slcid', 'documento_numero', 0, 1);" +
                $"insert into cat_atributo (atributo, atributo_codigo) values ('Voltaje', 'V{u}')");
            int doc = Documento("CB" + u, Estado("CB" + u));
            // The list reply carries one entry whose slc_number becomes the equipment serial.
            await Responder($"/ciber/{u}/todos", new JObject { { "data", new JObject { { "allslcslist", new JArray(new JObject { { "slc_number", numero }, { "slc_name", "L" + u }, { "address", "Calle 1" }, { "connected_since", "N/A" } }) } } } });
            // The detail reply carries attribute values keyed by attribute code V+u, which was
            // created above.
            await Responder($"/ciber/{u}/detalle", new JObject { { "slcid", numero }, { "assets", new JArray(new JObject { { "attributes", new JArray(new JObject { { "attributeName", "V" + u }, { "attributeValue", "220" } }) } }) } });

            var r = m_sitio.Enviar("POST", "api/syn/sincronizar", new JArray(new[] { todos, detalle }.Select(p => new JObject { { "idObjeto", doc }, { "id_puntoIntegracion", p } })), Sitio.Basic());

            Assert.Equal(new[] { "OK", "OK" }, r.Json.Select(x => (string)x["rta"]));
            // The slcid field is sent as a request header holding the document number, 77.
            Assert.Equal("77", (string)Recibidos($"/ciber/{u}/detalle").Single()["headers"]["slcid"]);
            // The equipment is created with its name and address, and its attribute value is saved
            // as the active row.
            Assert.Equal($"L{u}\tCalle 1\t220", m_sitio.Sql($"select e.equipo, e.ubicacion, a.equipoAtributo from equ_equipo e join equ_equipoAtributo a on a.id_equipo = e.id and a.active = 1 where e.equipo_serial = '{numero}'"));
        }
    }
}
