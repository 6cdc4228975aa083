/*
 * Tests the report endpoints and the S3 download path end to end. Each test POSTs an action name
 * wrapping a task or attachment with basic credentials, then checks the effects through direct
 * SQL, through the requests a local mock recorded, and through files on disk. The constructor
 * seeds state codes and catalog and attribute rows idempotently, since every test instance runs
 * it. Ot creates a ticket with its work order under this instance's codes. Enlace and Cifrar build
 * the encrypted query strings the download endpoints expect.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Click
{
    /// <summary>The Click reports (api/cli/reporte, api/cli/reporte/archivo) and the S3 download path (api/cli/archivoAWS, View/DescargarArchivo.aspx).</summary>
    [Collection("sitio")]
    public class ClickTests
    {
        /// <summary>
        /// Base address of the local S3-compatible bucket. SubirS3 PUTs objects here, and the site
        /// reads them back.
        /// </summary>
        private const string S3 = "http://127.0.0.1:8094/click-brivinex/click/";
        /// <summary>
        /// Mock endpoint that returns, as a JSON array, every outgoing request the site sent. Each
        /// entry has a ruta and a cuerpo.
        /// </summary>
        private const string ClickRecibidos = "http://127.0.0.1:8092/click/recibidos";
        /// <summary>
        /// Acknowledgement body the report endpoint returns on success.
        /// </summary>
        private const string Ok = "<MessageResult Status='1'/>";
        private readonly Sitio m_sitio;
        /// <summary>
        /// Per-instance suffix that keeps ticket, OT, subtype and key names unique across tests.
        /// </summary>
        private readonly string m_clave = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        public ClickTests(Sitio sitio)
        {
            m_sitio = sitio;
            // the state codes and the activity the reports look up by code (once for all tests)
            m_sitio.Sql(@"insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo)
                select t, c, c from (select 2 t, 'ABI' c union select 2, 'EJE' union select 2, 'CERINC' union select 2, 'NUEXITOSO'
                  union select 1, 'FINALIZADO_EJECUTADO' union select 1, 'EN_EJECUCION' union select 1, 'PENDIENTE_POR_APROBAR_COTIZACION_CLARO') e
                where not exists (select 1 from doc_estadoTipoDocumento x where x.estadoTipoDocumento_codigo = e.c and x.id_tipoDocumento = e.t);
                insert into cat_catalogo (catalogo, codigoInventario) select 'En sitio', 'on-site' from dual
                where not exists (select 1 from cat_catalogo where codigoInventario = 'on-site');
                insert into cat_atributo (atributo, atributo_codigo) select 'Observaciones de garantia', 'GuaranteeObservations' from dual
                where not exists (select 1 from cat_atributo where atributo_codigo = 'GuaranteeObservations');");
        }

        /// <summary>
        /// Returns the lowest id among states with this code and document type. Type 2 is the one
        /// the OT subtype uses and type 1 the ticket's. The ordering keeps the choice stable when
        /// more than one state shares a code.
        /// </summary>
        private string Estado(string codigo, int tipo = 2) =>
            m_sitio.Sql($"select id from doc_estadoTipoDocumento where estadoTipoDocumento_codigo = '{codigo}' and id_tipoDocumento = {tipo} order by id limit 1");

        /// <summary>A ticket and its work order CALL{clave}-1 (state ABI); the OT's id.</summary>
        private int Ot(string sufijo = "1", int numero = 0)
        {
            // Both Estado calls run as separate queries while the string is built. Inside the
            // batch, the OT's select reads last_insert_id() before its own insert, so the OT's
            // id_documento points at the ticket just created. The trailing select then returns the
            // OT's id. sufijo and numero let a test match a task's call number and OT number.
            string sql = $@"insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento_codigo, prefijo) values (1, 'T{m_clave}', 'T{m_clave}'), (2, 'O{m_clave}', 'O{m_clave}');
                insert into doc_documento (id_subtipoDocumento, documento_codigo, id_estadoTipoDocumento)
                  select id, 'TK{m_clave}', {Estado("EN_EJECUCION", 1)} from doc_subtipoDocumento where subtipoDocumento_codigo = 'T{m_clave}';
                insert into doc_documento (id_subtipoDocumento, documento_codigo, documento_numero, id_estadoTipoDocumento, id_documento)
                  select id, 'CALL{m_clave}-{sufijo}', {numero}, {Estado("ABI")}, last_insert_id() from doc_subtipoDocumento where subtipoDocumento_codigo = 'O{m_clave}';
                select last_insert_id();";
            return int.Parse(m_sitio.Sql(sql));
        }

        /// <summary>
        /// The where fragment is pasted in as given. The result is the state code of the matching
        /// document.
        /// </summary>
        private string EstadoDe(string where) =>
            m_sitio.Sql($"select e.estadoTipoDocumento_codigo from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where {where}");

        /// <summary>A Click task of this test's CALL id with every field the report reads.</summary>
        private JObject Tarea(string estado) => JObject.Parse($@"{{""CallID"": ""CALL{m_clave}"", ""Number"": 7,
            ""AssignmentStart"": ""2026-12-01T08:00:00"", ""AssignmentFinish"": ""2026-12-01T10:30:00"", ""Status"": {{""Name"": ""{estado}""}},
            ""PlanReparacion"": false, ""ObservationsAsset"": ""Revisado {m_clave}"", ""Observaciones"": ""Sin novedad"",
            ""FirstOnSiteDate"": ""2026-12-01T08:05:00"", ""OpenDate"": ""2026-11-30T09:00:00"", ""ScheduleDate"": ""2026-12-01T08:00:00"",
            ""DispatchDate"": ""2026-11-30T10:00:00"", ""AcknowledgeDate"": ""2026-11-30T10:05:00"", ""TravelDate"": ""2026-12-01T07:30:00"",
            ""CompletionDate"": ""2026-12-01T10:30:00"", ""CancellationDate"": """", ""IncompleteDate"": """",
            ""LocationInfo"": [{{""Latitude"": ""4.6"", ""Longitude"": ""-74.08"", ""EngineerLatitude"": ""4.61"", ""EngineerLongitude"": ""-74.09"",
              ""CalculatedDistance"": ""1.2"", ""OnsiteChangeResult"": ""ok""}}]}}");

        /// <summary>
        /// The body is { accion: contenido }. Error answers also come with status 200, as an
        /// &lt;Error&gt; string in the body, so callers compare the returned text.
        /// </summary>
        private string Reportar(string accion, JObject contenido, string ruta = "api/cli/reporte")
        {
            var r = m_sitio.Enviar("POST", ruta, new JObject { { accion, contenido } }, Sitio.Basic());
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            return (string)r.Json;
        }

        /// <summary>
        /// Blocks on the request. Each call returns every request the mock has recorded so far, so
        /// tests use Contains rather than position.
        /// </summary>
        private JArray Recibidos() => JArray.Parse(m_sitio.Cliente.GetStringAsync(ClickRecibidos).Result);

        /// <summary>
        /// The upload must succeed before an attachment report or a link refers to the key, because
        /// the site fetches the object from the bucket.
        /// </summary>
        private void SubirS3(string llave, string contenido)
        {
            var cuerpo = new ByteArrayContent(Encoding.UTF8.GetBytes(contenido));
            cuerpo.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            Assert.True(m_sitio.Cliente.PutAsync(S3 + llave, cuerpo).Result.IsSuccessStatusCode);
        }

        /// <summary>A download link value: Base64 of IV + AES-256-CBC under the SHA-256 of the setting llaveEnlaceArchivo, URL-encoded.</summary>
        private static string Cifrar(string texto)
        {
            // Aes.Create defaults to CBC with PKCS7 padding. GenerateIV gives a random IV, so the
            // same text encrypts differently on each call. The key must equal the one the site
            // derives from its setting, or decryption fails.
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("brivinex-enlace-archivo-local"));
                aes.GenerateIV();
                byte[] datos = Encoding.UTF8.GetBytes(texto);
                byte[] cifrado = aes.CreateEncryptor().TransformFinalBlock(datos, 0, datos.Length);
                // AES uses a 16-byte block, which is also the IV length, so the IV fills the first
                // 16 bytes and the ciphertext follows.
                byte[] todo = new byte[16 + cifrado.Length];
                aes.IV.CopyTo(todo, 0);
                cifrado.CopyTo(todo, 16);
                // Base64 can contain '+', '/' and '=', which would change meaning in a query
                // string, so the result is escaped.
                return Uri.EscapeDataString(Convert.ToBase64String(todo));
            }
        }

        [Fact]
        public void CompleteTask_DaALaOTSuReporteYEstadoYConfirmaAClick()
        {
            int ot = Ot();
            // The two attribute rows must exist before the report so the task's Number and
            // attachment count have somewhere to be stored. The guard keeps reruns from
            // duplicating them.
            m_sitio.Sql(@"insert into cat_atributo (atributo, atributo_codigo) select c, c from (select 'CS_NUMBER' c union select 'CS_TOTALARCHIVOS') a
                where not exists (select 1 from cat_atributo x where x.atributo_codigo = a.c);");
            // A Completed task for the OT created above.
            Assert.Equal(Ok, Reportar("CompleteTask", new JObject { { "Task", Tarea("Completed") } }));
            // the task's Number and its count of attachments are kept on the OT
            Assert.Equal("7,0", m_sitio.Sql($@"select group_concat(a.documentoAtributo order by c.atributo_codigo) from doc_documentoAtributo a
                join cat_atributo c on c.id = a.id_atributo where a.id_documento = {ot} and c.atributo_codigo in ('CS_NUMBER', 'CS_TOTALARCHIVOS')"));
            // The report code is "RT-" followed by its own id. trabajos comes from
            // ObservationsAsset. The hours are the assignment span, 08:00 to 10:30, which gives
            // 2.5.
            Assert.Equal($"RT-{m_sitio.Sql($"select id from ort_reporteTecnico where `id_documento.ot` = {ot}")}\tRevisado {m_clave}\t2.5",
                m_sitio.Sql($"select reporteTecnico_codigo, trabajos, horas from ort_reporteTecnico where `id_documento.ot` = {ot}"));
            // no attachments in every list: the OT closes incomplete; its ticket is finished
            Assert.Equal("CERINC", EstadoDe($"d.id = {ot}"));
            Assert.Equal("FINALIZADO_EJECUTADO", EstadoDe($"d.documento_codigo = 'TK{m_clave}'"));
            // The completion is forwarded to the mock's service route, carrying this test's CALL
            // id.
            Assert.Contains(Recibidos(), c => (string)c["ruta"] == "/click/servicio" && (string)c["cuerpo"]["Task"]["CallID"] == "CALL" + m_clave);
            // once all the counted attachments are in, the completion is confirmed and the count is marked sent (SC)
            string llave = "C" + m_clave + ".txt";
            // The object must be in the bucket before AttachDL names it.
            SubirS3(llave, "contenido " + m_clave);
            Assert.Equal(Ok, Reportar("AttachDL", new JObject { { "Attachment", new JObject { { "ExternalKey_SO", llave }, { "CallID", "CALL" + m_clave }, { "Label", "foto.txt" }, { "FileName", "foto.txt" } } } }, "api/cli/reporte/archivo"));
            // After the single counted attachment arrives, the count attribute's code becomes SC.
            Assert.Equal("SC", m_sitio.Sql($@"select a.documentoAtributo_codigo from doc_documentoAtributo a
                join cat_atributo c on c.id = a.id_atributo where a.id_documento = {ot} and c.atributo_codigo = 'CS_TOTALARCHIVOS'"));
        }

        [Fact]
        public void OtrasAccionesDeReporte_EscribenLoQueTraen()
        {
            // One OT receives three actions in turn, and each one adds a technical report.
            int ot = Ot();
            // on site: a report, and the ticket goes to "in execution"
            Assert.Equal(Ok, Reportar("UpdateAsset", new JObject { { "Task", Tarea("On-Site") } }));
            Assert.Equal("EN_EJECUCION", EstadoDe($"d.documento_codigo = 'TK{m_clave}'"));
            // the guarantee observations are kept on the OT
            var garantia = Tarea("Scheduled");
            garantia["GuaranteeObservations"] = "Garantia " + m_clave;
            Assert.Equal(Ok, Reportar("UpdateGuarantee", new JObject { { "Task", garantia } }));
            // No attribute filter is needed, because only UpdateGuarantee writes an attribute row
            // for this OT in this test.
            Assert.Equal("Garantia " + m_clave, m_sitio.Sql($"select documentoAtributo from doc_documentoAtributo where id_documento = {ot}"));
            Assert.Equal(Ok, Reportar("IncompleteTask", new JObject { { "Task", Tarea("Incompleted") } }));
            // The reports from UpdateAsset, UpdateGuarantee and IncompleteTask add up to three.
            Assert.Equal("3", m_sitio.Sql($"select count(*) from ort_reporteTecnico where `id_documento.ot` = {ot}"));
        }

        [Fact]
        public void Reporte_SinFechaDeCancelacionNiUbicacion_SeGuarda()
        {
            int ot = Ot();
            var tarea = Tarea("On-Site");
            // Both fields are optional. Without them a single report is still stored.
            tarea.Remove("CancellationDate");
            tarea.Remove("LocationInfo");
            Assert.Equal(Ok, Reportar("UpdateAsset", new JObject { { "Task", tarea } }));
            Assert.Equal("1", m_sitio.Sql($"select count(*) from ort_reporteTecnico where `id_documento.ot` = {ot}"));
        }

        [Fact]
        public void AttachDL_GuardaElObjetoDeS3ComoArchivoDeLaOT()
        {
            int ot = Ot();
            string llave = "F" + m_clave + ".txt";
            SubirS3(llave, "contenido " + m_clave);
            var adjunto = new JObject { { "Attachment", new JObject { { "ExternalKey_SO", llave }, { "CallID", "CALL" + m_clave }, { "Label", "foto.txt" }, { "FileName", "foto.txt" } } } };
            Assert.Equal(Ok, Reportar("AttachDL", adjunto, "api/cli/reporte/archivo"));
            // The file row is found by the key as archivo_codigo and the OT id as idObjeto.
            string[] fila = m_sitio.Sql($"select id, archivo, tabla, descripcion from gen_archivo where archivo_codigo = '{llave}' and idObjeto = {ot}").Split('\t');
            // The stored name is the label's base, an underscore, the row id and the extension.
            // For example, foto.txt with id 57 becomes foto_57.txt.
            Assert.Equal(new[] { $"foto_{fila[0]}.txt", "doc_documento_ot", "Click-Software" }, new[] { fila[1], fila[2], fila[3] });
            // The bucket's bytes are written under archivos/doc_documento_ot/<ot id>/ with that
            // stored name.
            Assert.Equal("contenido " + m_clave, File.ReadAllText(Path.Combine(Sitio.Raiz, "src/BRIVINEX/archivos/doc_documento_ot", ot.ToString(), fila[1])));
            // The site also notifies the mock's file route, passing the key at
            // Operations[0].Object.
            Assert.Contains(Recibidos(), c => (string)c["ruta"] == "/click/archivo" && (string)c["cuerpo"]["Operations"][0]["Object"]["ExternalKey_SO"] == llave);
        }

        [Fact]
        public void PlanCorrectivo_GuardaElDiagnosticoYMueveElTicket()
        {
            int ot = Ot();
            // A diagnosis text plus a contract flag of "No". The test expects the diagnosis saved,
            // enTaller 0 and the ticket moved to the pending-quotation state.
            var tarea = new JObject { { "CallID", "CALL" + m_clave }, { "ObservacionesCotizacion", "Cambiar motor " + m_clave }, { "Cumple_Contrato", new JObject { { "Name", "No" } } } };
            Assert.Equal(Ok, Reportar("PlanCorrectivo", new JObject { { "Task", tarea } }));
            Assert.Equal($"Cambiar motor {m_clave}\t0", m_sitio.Sql($"select diagnosticoInicial, enTaller from doc_documento where id = {ot}"));
            Assert.Equal("PENDIENTE_POR_APROBAR_COTIZACION_CLARO", EstadoDe($"d.documento_codigo = 'TK{m_clave}'"));
        }

        [Fact]
        public void PlanCorrectivo_DeUnaOTCerradaCreaLaOTHijaCotizada()
        {
            int ot = Ot();
            // Puts the OT in a final state (esFinal 1) and adds a supplier whose code matches the
            // task's NumeroDocumento. It also adds a service item coded ClServCotizacion + "-" +
            // ServCotizacion and ensures the AssignedEngineer attribute exists.
            m_sitio.Sql($@"insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento_codigo, esFinal) values (2, 'FIN{m_clave}', 1);
                update doc_documento set id_estadoTipoDocumento = last_insert_id() where id = {ot};
                insert into ter_tercero (tercero, tercero_codigo, esProveedor) values ('Proveedor', 'P{m_clave}', 1);
                insert into cat_catalogo (catalogo, codigoInventario) values ('Servicio', 'CL{m_clave}-SV');
                insert into cat_atributo (atributo, atributo_codigo) select 'Tecnico', 'AssignedEngineer' from dual
                  where not exists (select 1 from cat_atributo where atributo_codigo = 'AssignedEngineer');");
            var tarea = JObject.Parse($@"{{""CallID"": ""CALL{m_clave}"", ""Proveedor"": {{""NumeroDocumento"": ""P{m_clave}""}}, ""CausaCotizacion"": ""Desgaste"",
                ""ClServCotizacion"": ""CL{m_clave}"", ""ServCotizacion"": ""SV"", ""AssignedEngineer"": {{""Name"": ""Tecnico {m_clave}""}},
                ""Observaciones"": ""Reparar {m_clave}"", ""SubTotalCotizacion"": ""150000""}}");
            Assert.Equal(Ok, Reportar("PlanCorrectivo", new JObject { { "Task", tarea } }));
            // The child OT is found by id_documento pointing at the closed OT. Sql returns a
            // single value, so exactly one child is expected.
            string hija = m_sitio.Sql($"select id from doc_documento where id_documento = {ot}");
            Assert.Equal($"Reparar {m_clave}\tP{m_clave}", m_sitio.Sql($"select d.motivoServicio, t.tercero_codigo from doc_documento d join ter_tercero t on t.id = d.id_tercero_proveedor where d.id = {hija}"));
            // The child's item uses the service catalog entry, and its totalPlaneado is the task's
            // SubTotalCotizacion.
            Assert.Equal("CL" + m_clave + "-SV\t150000", m_sitio.Sql($"select c.codigoInventario, i.totalPlaneado from doc_itemDocumento i join cat_catalogo c on c.id = i.id_catalogo where i.id_documento = {hija}"));
            Assert.Equal("Tecnico " + m_clave, m_sitio.Sql($"select documentoAtributo from doc_documentoAtributo where id_documento = {hija}"));
            // Besides getting a child, the closed parent moves to EJE.
            Assert.Equal("EJE", EstadoDe($"d.id = {ot}"));
        }

        [Fact]
        public void CreateTaskSAMM_DaElMotivoDeCreacionALaOTHija()
        {
            // The suffix and number make the OT code CALL{clave}-88 with number 4321, matching the
            // task's NumeroLlamada and NumeroOT.
            int ot = Ot("88", 4321);
            // Ensures the reason code is tied to the NUEXITOSO state, and adds a state-history row
            // for the OT in that state so the action can stamp the reason there too.
            m_sitio.Sql($@"insert into doc_motivoestado (motivoestado_codigo, id_estadoTipoDocumento) select 'CREACLICK', {Estado("NUEXITOSO")} from dual
                  where not exists (select 1 from doc_motivoestado where motivoestado_codigo = 'CREACLICK');
                insert into doc_documento_estadoTipoDocumento (id_documento, id_estadoTipoDocumento) values ({ot}, {Estado("NUEXITOSO")});");
            var tarea = new JObject { { "CallID", "CALL" + m_clave }, { "NumeroOT", "4321" }, { "NumeroLlamada", new JObject { { "Name", "88" } } } };
            Assert.Equal(Ok, Reportar("CreateTaskSAMM", new JObject { { "Task", tarea } }));
            string motivo = m_sitio.Sql("select id from doc_motivoestado where motivoestado_codigo = 'CREACLICK' order by id limit 1");
            // The reason is written both on the OT and on its history row.
            Assert.Equal(motivo, m_sitio.Sql($"select id_motivoestado from doc_documento where id = {ot}"));
            Assert.Equal(motivo, m_sitio.Sql($"select id_motivoestado from doc_documento_estadoTipoDocumento where id_documento = {ot}"));
        }

        /// <summary>
        /// Uploads an object, registers a file row with the key as its name and idObjeto 0, and
        /// reads user 1's stored clave. It returns a query string with the encrypted row id as id
        /// and the encrypted "admin:&lt;clave&gt;" pair as t.
        /// </summary>
        private string Enlace(string llave)
        {
            SubirS3(llave, "bytes " + m_clave);
            string id = m_sitio.Sql($"insert into gen_archivo (archivo, archivo_codigo, tabla, idObjeto) values ('{llave}', '{llave}', 'doc_documento_ot', 0); select last_insert_id();");
            string clave = m_sitio.Sql("select clave from seg_usuario where id = 1");
            return $"id={Cifrar(id)}&t={Cifrar("admin:" + clave)}";
        }

        [Fact]
        public void ArchivoAWS_TraeElArchivoDeS3AlServidor()
        {
            string llave = "D" + m_clave + ".txt";
            var r = m_sitio.Enviar("GET", "api/cli/archivoAWS?" + Enlace(llave));
            // The returned url is URL-encoded and may use backslashes, so it is decoded and
            // normalised before the suffix check.
            string ruta = WebUtility.UrlDecode((string)r.Json["url"]).Replace('\\', '/');
            Assert.EndsWith("archivos/temp/" + llave, ruta);
            // The object has been copied from the bucket into archivos/temp under its key.
            Assert.Equal("bytes " + m_clave, File.ReadAllText(Path.Combine(Sitio.Raiz, "src/BRIVINEX/archivos/temp", llave)));
        }

        [Fact]
        public void DescargarArchivo_DevuelveLosBytesDelArchivo()
        {
            string llave = "P" + m_clave + ".txt";
            var respuesta = m_sitio.Cliente.GetAsync(m_sitio.Url + "View/DescargarArchivo.aspx?" + Enlace(llave)).Result;
            // GetValues returns a sequence, so the values are joined before comparing. The file is
            // served as an attachment named after its key.
            Assert.Equal("attachment; filename=" + llave, string.Join("", respuesta.Content.Headers.GetValues("Content-Disposition")));
            Assert.Equal("bytes " + m_clave, respuesta.Content.ReadAsStringAsync().Result);
            // The temporary copy is deleted after the bytes are sent.
            Assert.False(File.Exists(Path.Combine(Sitio.Raiz, "src/BRIVINEX/archivos/temp", llave)));
        }

        [Fact]
        public void Errores_RespondenConElTextoDelCodigo()
        {
            // An unrecognised action name gets the generic structure error.
            Assert.Equal("<Error>La estructura JSON no se reconoce.</Error>", Reportar("OtraAccion", new JObject()));
            var sinLlamada = Tarea("Completed");
            sinLlamada.Remove("CallID");
            Assert.Equal("<Error>Falta el campo CallID en Task o vacio/null</Error>", Reportar("CompleteTask", new JObject { { "Task", sinLlamada } }));
            // Ot was never called in this test, so no OT has this CALL id.
            Assert.Equal($"<Error>No se encontro o está repetida la OT: CALL{m_clave}</Error>", Reportar("CompleteTask", new JObject { { "Task", Tarea("Completed") } }));
            // An attachment whose CallID matches no OT names that id in the error.
            Assert.Equal($"<Error>No existe la OT con el numAutorizacion: X{m_clave}</Error>", Reportar("AttachDL",
                new JObject { { "Attachment", new JObject { { "ExternalKey_SO", "k" }, { "CallID", "X" + m_clave }, { "Label", "a.txt" } } } }));
            // a link whose token is not a user's is refused with the error envelope
            var r = m_sitio.Enviar("GET", $"api/cli/archivoAWS?id={Cifrar("1")}&t={Cifrar("admin:otra")}");
            // A token with a wrong password for the user is rejected, and the message sits in the
            // descripcion field.
            Assert.StartsWith("Credenciales invalidas", (string)r.Json["descripcion"]);
        }
    }
}
