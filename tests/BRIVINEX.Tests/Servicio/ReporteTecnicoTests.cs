/*
 * Integration tests that drive the service-report HTTP endpoints of a running site through the
 * shared Sitio fixture, then check the database rows, stored files and SMTP log those calls leave
 * behind. Each test seeds its own work order with NuevaOT, builds a report body with Reporte and
 * posts it with the fixture's token. CrearReporte wraps that post when a test only needs the id of
 * a saved report. GUID-derived keys and random nine-digit idmob values keep each test's rows apart
 * in the one database they all share. Assertions compare the tab-separated text that Sitio.Sql
 * returns for a query.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Servicio
{
    /// <summary>
    /// xUnit runs the classes of one collection one at a time, so these tests don't run alongside
    /// the other site tests that use the same database and log file.
    /// </summary>
    [Collection("sitio")]
    public class ReporteTecnicoTests
    {
        /// <summary>
        /// Base64 image content reused as the report signature and as every uploaded picture.
        /// ActualizarArchivoServicio and DetalleCli compare stored or returned images against this
        /// exact string, so it must stay valid base64.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
        /// <summary>
        /// Source of the idmob values: Next(100000000, 999999999) returns 100000000 through
        /// 999999998, because the upper bound is exclusive.
        /// </summary>
        private static readonly Random m_azar = new Random();
        private readonly Sitio m_sitio;
        public ReporteTecnicoTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Ids returned by NuevaOT. Actividad is the cat_catalogo row, which Reporte sends both as
        /// the activity and as the expense item. Correo is the unique recipient that the first test
        /// searches for in the SMTP log.
        /// </summary>
        private class Ot { public int Id, Actividad, Equipo, Subtipo; public string Correo; }

        /// <summary>A work order of the admin's tray, of its own subtype (with a report-mail rule), for equipment with an hour meter at 100.</summary>
        private Ot NuevaOT()
        {
            // Ten hex characters make the subtype name, code, prefix, catalog code and mail
            // address unique per call. The subtype prefix uses only the first three characters.
            string clave = Guid.NewGuid().ToString("N").Substring(0, 10);
            // One multi-statement batch chains the new ids through session variables. The catalog
            // row has manejaHorometro set, and the equipment's hour meter starts at 100. The
            // gen_envioCorreo row links report 4 to this subtype and its unique address, which the
            // first test later finds in the SMTP log. The final select returns d,c,e,s joined by
            // commas.
            string[] ids = m_sitio.Sql($@"insert into doc_subtipoDocumento (subtipoDocumento, subtipoDocumento_codigo, prefijo, id_tipoDocumento) values ('OT {clave}', '{clave}', 'OT{clave.Substring(0, 3)}', 2);
                set @s = last_insert_id();
                insert into cat_catalogo (catalogo, codigoInventario, manejaHorometro) values ('Preventivo {clave}', '{clave}', 1); set @c = last_insert_id();
                insert into equ_equipo (equipo, id_catalogo_equipo, horometroActual) values ('Compresor {clave}', @c, 100); set @e = last_insert_id();
                insert into doc_documento (prefijo, documento_numero, id_subtipoDocumento, id_equipo, id_usuario_creo) values ('OT', 7, @s, @e, 1); set @d = last_insert_id();
                insert into gen_envioCorreo (envioCorreo_codigo, estrategia, id_subtipoDocumento, id_reporte, destinatarios) values ('9_REP', 1, @s, 4, '{clave}@cliente.local');
                select concat_ws(',', @d, @c, @e, @s);").Split(',');
            // Index order follows the concat_ws above: document, catalog, equipment, subtype.
            return new Ot { Id = int.Parse(ids[0]), Actividad = int.Parse(ids[1]), Equipo = int.Parse(ids[2]), Subtipo = int.Parse(ids[3]), Correo = clave + "@cliente.local" };
        }

        /// <summary>
        /// In this interpolated verbatim string, doubled braces and doubled quotes are literal JSON
        /// braces and quotes. terminado becomes lowercase true or false. The same idmob goes into
        /// reporte and programacion. The values set here are what the first test expects back:
        /// start 08:00 plus duration 1.5 gives 09:30, the hour meter 120.5 replaces the seeded 100,
        /// and the expense is 2 at 5000 described "peaje".
        /// </summary>
        private static JObject Reporte(Ot ot, string idmob, bool terminado = true)
        {
            return JObject.Parse($@"{{""reporte"":{{""idmob"":""{idmob}"",""trabajos"":""Cambio de filtro {idmob}"",""recomendaciones"":""Revisar en un mes"",
                ""firma"":{{""firma"":""{Png}"",""formato"":""png"",""codificacion"":""base64""}},""cantidadFirmas"":2,""reporteTerminado"":{terminado.ToString().ToLower()},""horometro"":""120.5""}},
                ""programacion"":{{""idot"":{ot.Id},""idmob"":""{idmob}"",""inicio"":""2026-01-10T08:00:00""}},
                ""actividades"":[{{""id"":{ot.Actividad},""duracion"":""1.5"",""orden"":1}}], ""tecnicos"":[{{""id"":1}}],
                ""detalleGasto"":[{{""id"":{ot.Actividad},""cantidad"":2,""valor"":5000,""descripcion"":""peaje""}}],
                ""evaluacion"":{{""calificacion"":5,""observacion"":""bien""}}}}");
        }

        /// <summary>
        /// Passes the response text as the assertion message, so a failed save shows the server's
        /// answer. Returns the new report's id.
        /// </summary>
        private int CrearReporte(Ot ot)
        {
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", Reporte(ot, m_azar.Next(100000000, 999999999).ToString()), m_sitio.Token());
            Assert.True(200 == (int)r.Json["respuesta"], r.Texto);
            return (int)r.Json["id"];
        }

        [Fact]
        public void Reporte_GuardaTiemposFirmaHorometroGastoYEvaluacion_CambiaEstadoYEnviaCorreo()
        {
            Ot ot = NuevaOT();
            // A fresh random idmob per post keeps this report separate from reports saved by other
            // tests.
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", Reporte(ot, m_azar.Next(100000000, 999999999).ToString()), m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            int id = (int)r.Json["id"];
            // The report code is expected to be "RT-" followed by its own id.
            Assert.Equal("RT-" + id, (string)r.Json["codigo"]);
            // The programacion row stores the end hour computed from the start: 08:00 plus 1.5
            // hours gives 09:30. Its user is 1, the only technician sent.
            Assert.Equal($"{ot.Id}\t{ot.Actividad}\t1.5\t09:30\t1", m_sitio.Sql($"select `id_documento.ot`, id_catalogo_actividad, duracion, hasta_h, id_usuario from ort_programacion where id_reportetecnico = {id}"));
            // The signature sent inside the report is recorded with origen 'appsamm'. This differs
            // from the empty origen that recibirFirmas leaves.
            Assert.Equal("1", m_sitio.Sql($"select count(*) from gen_firma where tabla = 'ort_reporteTecnico' and idObjeto = {id} and origen = 'appsamm'"));
            Assert.Equal("2", m_sitio.Sql($"select count(*) from equ_equipoAtributo where id_reporteTecnico = {id} and id_atributo = 0 and `id_documento.ot` = {ot.Id} and id_equipo = {ot.Equipo}"));
            // The equipment's hour meter moves from the seeded 100 to the reported 120.5.
            Assert.Equal("120.5", m_sitio.Sql($"select horometroActual from equ_equipo where id = {ot.Equipo}"));
            Assert.Equal("120.5\t1", m_sitio.Sql($"select horometro, id_tipoTrazabilidad from equ_trazabilidad where id_reporteTecnico = {id}"));
            // The expense is reached through the report's id_documento_gasto, not through the OT.
            Assert.Equal("2\t5000\tpeaje", m_sitio.Sql($"select g.cantidad, g.valor, g.detalleGasto from gas_detalleGasto g join ort_reporteTecnico r on r.id_documento_gasto = g.id_documento where r.id = {id}"));
            Assert.Equal("5", m_sitio.Sql($"select calificacion from ort_evaluacion where `id_documento.ot` = {ot.Id}"));
            // A finished report moves the OT to the state coded CUR.
            Assert.Equal("CUR", m_sitio.Sql($"select e.estadoTipoDocumento_codigo from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where d.id = {ot.Id}"));
            string log = File.ReadAllText(Path.Combine(Sitio.Raiz, "var", "log", "smtp.log"));
            // The recipients line holding the OT's unique address locates this test's message
            // among all the messages in the shared log.
            int inicio = log.IndexOf("recips: ['" + ot.Correo + "']");
            Assert.True(inicio >= 0);
            // Slices only as far as the first END MESSAGE after that line, so the attachment check
            // can't match a later message.
            string mensaje = log.Substring(inicio, log.IndexOf("END MESSAGE", inicio) - inicio);
            // The attachment name carries report 4, as set in the mail rule, and the OT id.
            Assert.Contains("reporte_4_" + ot.Id + "_", mensaje);
        }

        [Fact]
        public void Reporte_ErroresDeOtFechaYEquipo_YSinOtCreaUnaOTNumerada()
        {
            Ot ot = NuevaOT();
            // An OT id with no document gives 401 and names the id in the description.
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", Reporte(new Ot { Id = 987654321, Actividad = ot.Actividad }, "1"), m_sitio.Token());
            Assert.Equal(401, (int)r.Json["respuesta"]);
            Assert.Equal("No existe la OT 987654321", (string)r.Json["descripcion"]);

            JObject futuro = Reporte(ot, "2");
            // The "s" format gives a sortable local timestamp one hour ahead, which the endpoint
            // refuses as later than now.
            futuro["programacion"]["inicio"] = DateTime.Now.AddHours(1).ToString("s");
            Assert.Equal("Fecha mayor a la actual", (string)m_sitio.Enviar("POST", "api/servicio/reporte", futuro, m_sitio.Token()).Json["descripcion"]);

            JObject sinOt = Reporte(ot, "3");
            ((JObject)sinOt["programacion"]).Remove("idot");
            // Without idot, the endpoint has to create an OT, and for that it requires id_equipo.
            Assert.Equal("Es necesario el campo id_equipo para generar la OT", (string)m_sitio.Enviar("POST", "api/servicio/reporte", sinOt, m_sitio.Token()).Json["descripcion"]);
            // The two refused posts left no programacion row for the seeded OT.
            Assert.Equal("0", m_sitio.Sql($"select count(*) from ort_programacion where `id_documento.ot` = {ot.Id}"));

            sinOt["id_equipo"] = ot.Equipo;
            sinOt["reporte"]["id_subtipoDocumento"] = ot.Subtipo;
            // A fresh idmob goes into both places, so this post is not matched with the earlier
            // attempts.
            sinOt["reporte"]["idmob"] = sinOt["programacion"]["idmob"] = m_azar.Next(100000000, 999999999).ToString();
            var r2 = m_sitio.Enviar("POST", "api/servicio/reporte", sinOt, m_sitio.Token());
            Assert.True(200 == (int)r2.Json["respuesta"], r2.Texto);
            // The OT created for the report is numbered 1, not 7 like the seeded one.
            Assert.Equal("1", m_sitio.Sql($"select d.documento_numero from ort_reporteTecnico r join doc_documento d on d.id = r.`id_documento.ot` where r.id = {r2.Json["id"]}"));
        }

        [Fact]
        public void ReporteSinTerminar_ProgramaLaSiguienteVisita()
        {
            Ot ot = NuevaOT();
            JObject pedido = Reporte(ot, m_azar.Next(100000000, 999999999).ToString(), false);
            // An unfinished report carries nuevaProgramacion for the next visit of the same OT.
            pedido["nuevaProgramacion"] = JObject.Parse($@"{{""inicio"":""2026-02-01T10:00:00"",""duracion"":3,""idot"":{ot.Id}}}");
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            // The next visit is stored as a programacion row not yet reported (id_reporteTecnico
            // 0). Its id_reporteTecnico_origen points at the report that scheduled it.
            Assert.Equal($"2026-02-01 10:00:00\t3\t{r.Json["id"]}", m_sitio.Sql($"select desde_fh, duracion, id_reporteTecnico_origen from ort_programacion where `id_documento.ot` = {ot.Id} and id_reporteTecnico = 0"));
        }

        [Fact]
        public void ActualizarArchivoServicio_GuardaLaImagenEnLaOT()
        {
            Ot ot = NuevaOT();
            int id = CrearReporte(ot);
            // Uploads an image linked both to the OT and to the report just saved.
            var r = m_sitio.Enviar("POST", "api/servicio/actArcSer", JObject.Parse($@"{{""reporteServicioArchivo"":{{""id_ot"":{ot.Id},""id_reporte"":{id},""descripcion"":""placa"",""imagen"":{{""base64"":""{Png}""}}}}}}"), m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            // The description echoes both ids in the form "id_ot:<ot> id_reporte:<report>".
            Assert.Equal($"id_ot:{ot.Id} id_reporte:{id}", (string)r.Json["descripcion"]);
            string archivo = m_sitio.Sql($"select archivo from gen_archivo where tabla = 'doc_documento_ot' and idObjeto = {ot.Id} and descripcion = 'placa'");
            // The stored file sits under archivos/doc_documento_ot/<ot id>/ with the name from
            // gen_archivo. Re-encoding its bytes must give back Png exactly.
            Assert.Equal(Png, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "archivos", "doc_documento_ot", ot.Id.ToString(), archivo))));
        }

        [Fact]
        public void ReporteConCheckList_GuardaRespuestasEImagenesAutoguardadasDeAtributos()
        {
            Ot ot = NuevaOT();
            // Creates a list with two attributes and attaches both to the OT's subtype: 'Estado'
            // is mandatory and 'Foto placa' is not. Returns list, Estado, Foto placa in that
            // order.
            string[] ids = m_sitio.Sql($@"insert into cat_pruebaCheckList (pruebaCheckList) values ('Servicio'); set @l = last_insert_id();
                insert into cat_atributo (atributo, id_tipoAtributo, esObligatorio) values ('Estado', 1, 1); set @a = last_insert_id();
                insert into cat_atributo (atributo, id_tipoAtributo) values ('Foto placa', 1); set @f = last_insert_id();
                insert into mob_plantillaListaChequeo (id_pruebaCheckList, id_atributo, id_subtipoDocumento) values (@l, @a, {ot.Subtipo}), (@l, @f, {ot.Subtipo});
                select concat_ws(',', @l, @a, @f);").Split(',');
            string idmob = m_azar.Next(100000000, 999999999).ToString();
            // The image is uploaded before any report exists (id_reporte 0), keyed only by
            // id_programacion. That value is reused as the report's idmob below, which is how the
            // saved report picks up the image.
            var r = m_sitio.Enviar("POST", "api/servicio/actArcSer", JObject.Parse($@"{{""reporteServicioArchivo"":{{""id_ot"":{ot.Id},""id_reporte"":0,""id_atributo"":{ids[2]},""id_lista"":{ids[0]},""descripcion"":""placa"",""imagen"":{{""base64"":""{Png}""}},""id_programacion"":{idmob}}}}}"), m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            JObject pedido = Reporte(ot, idmob);
            // Only the mandatory attribute is answered; the photo attribute is covered by the
            // autosaved image.
            pedido["checkList"] = JArray.Parse($@"[{{""id"":{ids[1]},""texto"":""Bueno""}}]");
            r = m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            int id = (int)r.Json["id"];
            Assert.Equal("Bueno", m_sitio.Sql($"select equipoAtributo from equ_equipoAtributo where id_reporteTecnico = {id} and id_atributo = {ids[1]} and id_pruebaCheckList = {ids[0]}"));
            // The photo attribute's value is the description given with the upload.
            Assert.Equal("placa", m_sitio.Sql($"select equipoAtributo from equ_equipoAtributo where id_reporteTecnico = {id} and id_atributo = {ids[2]}"));
            // The report's file is named after the attribute, "Foto placa.png".
            Assert.Equal("Foto placa.png", m_sitio.Sql($"select archivo from gen_archivo where tabla = 'ort_reporteTecnico' and idObjeto = {id}"));
            // The OT is linked to the checklist exactly once.
            Assert.Equal("1", m_sitio.Sql($"select count(*) from `doc_documento.ot_pruebaCheckList` where `id_documento.ot` = {ot.Id} and id_pruebaCheckList = {ids[0]}"));
        }

        [Fact]
        public void ReporteSinOtConImagenAutoguardada_CierraLaOTQueCrea()
        {
            Ot ot = NuevaOT();
            string[] ids = m_sitio.Sql($@"insert into cat_pruebaCheckList (pruebaCheckList) values ('Servicio'); set @l = last_insert_id();
                insert into cat_atributo (atributo, id_tipoAtributo) values ('Foto', 1); set @f = last_insert_id();
                insert into cat_atributo (atributo, id_tipoAtributo) values ('Plano', 1); set @p = last_insert_id();
                insert into mob_plantillaListaChequeo (id_pruebaCheckList, id_atributo, id_subtipoDocumento) values (@l, @f, {ot.Subtipo}), (@l, @p, {ot.Subtipo});
                select concat_ws(',', @l, @f, @p);").Split(',');
            string idmob = m_azar.Next(100000000, 999999999).ToString();
            // Both images are autosaved with no OT and no report. Only id_programacion ties them
            // to the report posted next.
            foreach (string atributo in new[] { ids[1], ids[2] })
                m_sitio.Enviar("POST", "api/servicio/actArcSer", JObject.Parse($@"{{""reporteServicioArchivo"":{{""id_ot"":0,""id_reporte"":0,""id_atributo"":{atributo},""id_lista"":{ids[0]},""imagen"":{{""base64"":""{Png}""}},""id_programacion"":{idmob}}}}}"), m_sitio.Token());
            JObject pedido = Reporte(ot, idmob);
            ((JObject)pedido["programacion"]).Remove("idot");
            pedido["id_equipo"] = ot.Equipo;
            pedido["reporte"]["id_subtipoDocumento"] = ot.Subtipo;
            // An empty checkList with no mandatory attribute in the template passes validation.
            pedido["checkList"] = new JArray();
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token());
            Assert.True(200 == (int)r.Json["respuesta"], r.Texto);
            // Reads the id of the OT the report created, which the next checks use.
            string nueva = m_sitio.Sql($"select `id_documento.ot` from ort_reporteTecnico where id = {r.Json["id"]}");
            Assert.Equal("CUR", m_sitio.Sql($"select e.estadoTipoDocumento_codigo from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where d.id = {nueva}"));
            // both images stay in force, and each goes with the OT the report created
            Assert.Equal("Foto.png,Plano.png", m_sitio.Sql($"select group_concat(archivo order by archivo) from gen_archivo where tabla = 'ort_reporteTecnico' and idObjeto = {r.Json["id"]} and active = 1"));
            Assert.Equal(nueva + "," + nueva, m_sitio.Sql($"select group_concat(`id_documento.ot`) from equ_equipoAtributo where id_reporteTecnico = {r.Json["id"]} and id_atributo in ({ids[1]}, {ids[2]})"));
        }

        [Fact]
        public void Reporte_RepuestoSinCantidadOChecklistSinAtributo_RespondeElError()
        {
            Ot ot = NuevaOT();
            JObject pedido = Reporte(ot, m_azar.Next(100000000, 999999999).ToString());
            // An item in repuestosPendientes without cantidad is refused with a message naming the
            // field.
            pedido["repuestosPendientes"] = JArray.Parse($@"[{{""id"":{ot.Actividad},""idOpcion"":1}}]");
            var r = m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token());
            Assert.Equal("Se requiere el campo cantidad en repuestosPendientes", (string)r.Json["descripcion"]);

            // Attaches a non-mandatory attribute to the subtype so that the checklist answers
            // below are checked against a template.
            m_sitio.Sql($@"insert into cat_pruebaCheckList (pruebaCheckList) values ('Servicio'); set @l = last_insert_id(); insert into cat_atributo (atributo, id_tipoAtributo) values ('Estado', 1);
                insert into mob_plantillaListaChequeo (id_pruebaCheckList, id_atributo, id_subtipoDocumento) values (@l, last_insert_id(), {ot.Subtipo});");
            pedido = Reporte(ot, m_azar.Next(100000000, 999999999).ToString());
            // An answer whose id is not an attribute is refused, and the message names the id.
            pedido["checkList"] = JArray.Parse(@"[{""id"":987654321,""texto"":""Bueno""}]");
            r = m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token());
            Assert.Equal("No existe el atributo con id = 987654321", (string)r.Json["descripcion"]);
            // An answer with no id at all gets its own message.
            pedido["checkList"] = JArray.Parse(@"[{""texto"":""Bueno""}]");
            Assert.Equal("Falta el campo id en checklist", (string)m_sitio.Enviar("POST", "api/servicio/reporte", pedido, m_sitio.Token()).Json["descripcion"]);
        }

        [Fact]
        public void DetalleCli_DevuelveElReporteGuardadoYSusArchivos()
        {
            Ot ot = NuevaOT();
            int id = CrearReporte(ot);
            // Attaches the image labeled "antes" to the report so that detalleCli has one archivo
            // to return.
            m_sitio.Enviar("POST", "api/servicio/actArcSer", JObject.Parse($@"{{""reporteServicioArchivo"":{{""id_ot"":{ot.Id},""id_reporte"":{id},""descripcion"":""antes"",""imagen"":{{""base64"":""{Png}""}}}}}}"), m_sitio.Token());
            JToken detalle = m_sitio.Enviar("GET", "api/servicio/detalleCli/" + id, null, m_sitio.Token()).Json;
            Assert.Equal("RT-" + id, (string)detalle["reporte"]["reporteTecnico_codigo"]);
            Assert.StartsWith("Cambio de filtro", (string)detalle["reporte"]["trabajos"]);
            // Duration comes back as a number here, although it was sent as the string "1.5".
            Assert.Equal(1.5, (double)detalle["programacion"][0]["duracion"]);
            Assert.Equal("antes", (string)detalle["archivos"][0]["descripcion"]);
            // The file is returned inline as base64 identical to what was uploaded.
            Assert.Equal(Png, (string)detalle["archivos"][0]["imagen"]);
            // An unknown report id gives 401.
            Assert.Equal(401, (int)m_sitio.Enviar("GET", "api/servicio/detalleCli/987654321", null, m_sitio.Token()).Json["respuesta"]);
        }

        [Fact]
        public void Recibir_ListaLosServiciosProgramadosDelTecnico()
        {
            Ot ot = NuevaOT();
            // Schedules a visit for user 1 starting now. The returned id is compared as a string
            // against id_programacion in the listing.
            string prog = m_sitio.Sql($"insert into ort_programacion (`id_documento.ot`, desde_fh, duracion, id_usuario) values ({ot.Id}, now(), 2, 1); select last_insert_id();");
            JToken r = m_sitio.Enviar("GET", "api/servicio/recibir", null, m_sitio.Token()).Json;
            // Single also proves the programacion appears only once in the list.
            JToken servicio = ((JArray)r["doc_documento"]).Single(s => (string)s["id_programacion"] == prog);
            Assert.Equal(ot.Id, (int)servicio["id"]);
            Assert.StartsWith("Compresor", (string)servicio["equipo"]);
        }

        [Fact]
        public void RecibirFirmas_FirmaCadaReporte_YSinImagenRespondeElError()
        {
            Ot ot = NuevaOT();
            // Two reports on the same OT, both to be signed by one post.
            int a = CrearReporte(ot), b = CrearReporte(ot);
            // id_reportes is a single comma-separated string, not a JSON array.
            var pedido = new JObject { { "id_reportes", a + "," + b }, { "imagen", Png } };
            var r = m_sitio.Enviar("POST", "api/servicio/recibirFirmas", pedido, m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            // Signatures saved this way carry an empty origen, unlike the 'appsamm' origen of a
            // signature sent inside a report.
            Assert.Equal("2", m_sitio.Sql($"select count(*) from gen_firma where tabla = 'ort_reporteTecnico' and idObjeto in ({a}, {b}) and origen = ''"));
            r = m_sitio.Enviar("POST", "api/servicio/recibirFirmas", new JObject { { "id_reportes", a.ToString() } }, m_sitio.Token());
            Assert.Equal(400, (int)r.Json["respuesta"]);
            // A request without imagen gives 400 and names the missing field.
            Assert.Equal("No existe el campo imagen", (string)r.Json["descripcion"]);
        }

        [Fact]
        public void Autoguardado_GuardaElBorradorYCambiaElEstadoPorLaUltimaActividad_YLaBandejaLoMuestra()
        {
            Ot ot = NuevaOT();
            // Creates a new OT state coded EJE and gives it to the activity's catalog row. The
            // autosave should then move the OT to that state.
            string estado = m_sitio.Sql($"insert into doc_estadoTipoDocumento (estadoTipoDocumento_codigo, id_tipoDocumento) values ('EJE', 2); set @e = last_insert_id(); update cat_catalogo set id_estadoTipoDocumento = @e where id = {ot.Actividad}; select @e;");
            int prog = int.Parse(m_sitio.Sql($"insert into ort_programacion (`id_documento.ot`, desde_fh, duracion, id_usuario) values ({ot.Id}, now(), 2, 1); select last_insert_id();"));
            // The draft names one activity. Its state is the one expected on the OT after the
            // autosave.
            var pedido = JObject.Parse($@"{{""id_programacion"":{prog},""id_ot"":{ot.Id},""actividades"":[{{""id"":{ot.Actividad},""orden"":2}}]}}");
            var r = m_sitio.Enviar("POST", "api/servicio/autoguardado", pedido, m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            // The response id is the programacion id that was sent.
            Assert.Equal(prog, (int)r.Json["id"]);
            Assert.Equal(estado, m_sitio.Sql($"select id_estadoTipoDocumento from doc_documento where id = {ot.Id}"));
            // The draft is written verbatim as <programacion id>.txt under
            // plantillas/soporte/autoguardadoapp, and DeepEquals checks it against the request.
            Assert.True(JToken.DeepEquals(pedido, JObject.Parse(File.ReadAllText(Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "plantillas", "soporte", "autoguardadoapp", prog + ".txt")))));

            // the tray row of the OT carries the visit not yet reported with its draft, and reporteTerminado once its report is finished
            Func<JToken> fila = () => ((JArray)m_sitio.Enviar("GET", "api/docs/bandejaServicios", null, m_sitio.Token()).Json).Single(f => (int)f["id"] == ot.Id);
            Assert.Equal(prog, (int)fila()["id_programacion"]);
            Assert.True(JToken.DeepEquals(pedido, fila()["autoguardado"]));
            Assert.False((bool)fila()["reporteTerminado"]);
            // Using prog as idmob makes this report close the programacion the draft belongs to.
            Assert.Equal(200, (int)m_sitio.Enviar("POST", "api/servicio/reporte", Reporte(ot, prog.ToString()), m_sitio.Token()).Json["respuesta"]);
            Assert.True((bool)fila()["reporteTerminado"]);
        }

        [Fact]
        public void AutoguardadoAdjuntos_GuardaLosAdjuntos()
        {
            // No OT or programacion row is seeded; the random value only names the file and keeps
            // it from clashing with other runs.
            int prog = m_azar.Next(100000000, 999999999);
            var pedido = JObject.Parse($@"{{""adjuntos"":{{""id_programacion"":{prog},""id_ot"":5,""archivos"":[{{""base64"":""{Png}"",""descripcion"":""foto""}}]}}}}");
            var r = m_sitio.Enviar("POST", "api/servicio/autoguardado/adjuntos", pedido, m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            // Attachments go to <programacion id>att.txt next to the report drafts, and their
            // content is stored unchanged.
            Assert.True(JToken.DeepEquals(pedido, JObject.Parse(File.ReadAllText(Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "plantillas", "soporte", "autoguardadoapp", prog + "att.txt")))));
        }

        [Fact]
        public void AutoguardadosXOT_DevuelveLosBorradoresDeSusProgramaciones()
        {
            Ot ot = NuevaOT();
            string prog = m_sitio.Sql($"insert into ort_programacion (`id_documento.ot`, desde_fh, duracion, id_usuario) values ({ot.Id}, now(), 2, 1); select last_insert_id();");
            // Both bodies are posted as raw strings, so the base64 decode below can be compared
            // with them character for character.
            string reporte = $@"{{""id_programacion"":{prog},""id_ot"":{ot.Id}}}", adjunto = $@"{{""adjuntos"":{{""id_programacion"":{prog},""id_ot"":{ot.Id},""archivos"":[]}}}}";
            m_sitio.Enviar("POST", "api/servicio/autoguardado", reporte, m_sitio.Token());
            m_sitio.Enviar("POST", "api/servicio/autoguardado/adjuntos", adjunto, m_sitio.Token());
            // This endpoint is called with Sitio.Basic() credentials instead of the token. Its
            // answer maps each programacion id to base64 of the stored draft and attachments.
            JToken r = m_sitio.Enviar("GET", "api/servicio/autoguardado/ot/" + ot.Id, null, Sitio.Basic()).Json;
            Assert.Equal(reporte, Encoding.UTF8.GetString(Convert.FromBase64String((string)r[prog]["reporte"])));
            Assert.Equal(adjunto, Encoding.UTF8.GetString(Convert.FromBase64String((string)r[prog]["adjunto"])));
        }
    }
}
