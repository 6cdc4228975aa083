/*
 * These tests call three integration endpoints with Basic authentication instead of a token: call
 * intake (pritalio/llamada), monthly OT generation (fenrofen/otsMensuales) and a client's offices
 * (asisb/oficinas). Each test sets up data with Datos and SQL, calls the endpoint through the
 * shared Sitio, and checks the reply or the rows it wrote.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Servicios
{
    /// <summary>PRITALIO calls, FENROFEN monthly work orders and the offices of a client (GestionOnLine).</summary>
    [Collection("sitio")]
    public class IntegracionesTests
    {
        private readonly Sitio s;
        public IntegracionesTests(Sitio sitio) { s = sitio; }

        /// <summary>
        /// The endpoint takes a batch under "llamada" and answers a list under "llamadas". The
        /// helper sends a one-call batch and returns its only answer.
        /// </summary>
        private JToken Llamada(object llamada) => s.Enviar("POST", "api/cli/pritalio/llamada", new { llamada = new[] { llamada } }, Sitio.Basic()).Json["llamadas"][0];

        [Fact]
        public void Llamada_CreaLaSolicitudConLosDatosDeLaOficina()
        {
            var d = new Datos(s);
            // The department is created with a code equal to the extension sent, which is how the
            // request gets its department.
            s.Sql("INSERT INTO ort_departamentoSolicitud (departamentoSolicitud, departamentoSolicitud_codigo) VALUES ('Ext', 'X" + d.u + "')");
            var r = Llamada(new { id = "L" + d.u, nit = d.nit, origen = "T" + d.u, extension = "X" + d.u, inicio = "2026-12-01 10:00:00" });
            Assert.Equal(200, (int)r["respuesta"]);
            // The expected row is the call id as code, the client and office, the office's address
            // and requester, the department matched by extension, and the prefix SOL. It also
            // holds documento_numero > 0 (printed as 1), state NUE and priority ALTA.
            Assert.Equal("L" + d.u + "\t" + d.tercero + "\t" + d.sucursal + "\tNorte 12\tBeto\tX" + d.u + "\tSOL\t1\tNUE\tALTA",
                s.Sql("SELECT d.documento_codigo, d.id_tercero_cliente, d.id_sucursal, d.direccion, d.solicitante, dep.departamentoSolicitud_codigo, d.prefijo, d.documento_numero > 0, e.estadoTipoDocumento_codigo, "
                + "p.prioridadDocumento_codigo FROM doc_documento d JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento "
                + "JOIN doc_prioridadDocumento p ON p.id = d.id_prioridadDocumento WHERE d.id = " + (int)r["id"]));
        }

        [Fact]
        public void Llamada_ConFinGuardaLaDuracion_SinFinNoDuplica_YSinClienteUsaElPivote()
        {
            var d = new Datos(s);
            // An unknown nit files the request under the tercero with nit PIVOT; the join on that
            // nit gives an empty result for any other client. Empty origin and unknown extension
            // fall back to "000", "Sin dirección", "Nadie" and department VERIFICA.
            int id = (int)Llamada(new { id = "L" + d.u, nit = "NOEXISTE" + d.u, origen = "", extension = "NOEXT", inicio = "2026-12-01 10:00:00" })["id"];
            Assert.Equal("000\tSin dirección\tNadie\tVERIFICA", s.Sql("SELECT d.telefono, d.direccion, d.solicitante, dep.departamentoSolicitud_codigo FROM doc_documento d "
                + "JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud JOIN ter_tercero t ON t.id = d.id_tercero_cliente AND t.tercero_nit = 'PIVOT' WHERE d.id = " + id));
            // Sending the same call id again, with or without fin, returns the same document
            // rather than a new one.
            Assert.Equal(id, (int)Llamada(new { id = "L" + d.u, nit = d.nit, origen = "", extension = "", inicio = "2026-12-01 10:00:00" })["id"]);
            Assert.Equal(id, (int)Llamada(new { id = "L" + d.u, nit = d.nit, origen = "", extension = "", inicio = "2026-12-01 10:00:00", fin = "2026-12-01 10:12:30" })["id"]);
            // A later fin replaces the earlier one. From 10:00:00 to 10:20:00 is 20 minutes, which
            // is what PT_DURACION must hold.
            Llamada(new { id = "L" + d.u, nit = d.nit, origen = "", extension = "", inicio = "2026-12-01 10:00:00", fin = "2026-12-01 10:20:00" });
            Assert.Equal("1", s.Sql("SELECT COUNT(*) FROM doc_documento WHERE documento_codigo = 'L" + d.u + "'"));
            Assert.Equal("20", s.Sql("SELECT a.documentoAtributo FROM doc_documentoAtributo a JOIN cat_atributo c ON c.id = a.id_atributo AND c.atributo_codigo = 'PT_DURACION' WHERE a.id_documento = " + id));
            // A fin that cannot be read as a date is reported in descripcion, not with an HTTP
            // error.
            Assert.Contains("Fecha fin invalida", (string)Llamada(new { id = "L" + d.u, nit = d.nit, origen = "", extension = "", inicio = "", fin = "nunca" })["descripcion"]);
        }

        [Fact]
        public void OtsMensuales_CreaLaOTDeLasVisitasDelMesDeCadaContrato()
        {
            var d = new Datos(s);
            // Chain for the monthly OT: an OT subtype (document type 2), a contract naming client
            // and subtype, the equipment under contract at value 50, and two fixed visits. Both
            // visits fall in the current month, one now and one on the first day.
            int sub = Datos.Id(s, "INSERT INTO doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, prefijo) VALUES (2, 'OT preventiva', 'P" + d.u + "')");
            int contrato = Datos.Id(s, "INSERT INTO cnt_contrato (contrato, id_tercero, id_subtipoDocumento) VALUES ('Contrato " + d.u + "', " + d.tercero + ", " + sub + ")");
            int ce = Datos.Id(s, "INSERT INTO cnt_contratoEquipo (id_contrato, id_equipo, valor) VALUES (" + contrato + ", " + d.equipo + ", 50)");
            s.Sql("INSERT INTO cnt_visitaFija (id_contratoEquipo, fecha_ff) VALUES (" + ce + ", NOW()), (" + ce + ", DATE_FORMAT(NOW(), '%Y-%m-01'))");
            // the monthly OTs are made only for an authenticated caller
            Assert.Equal(HttpStatusCode.Unauthorized, s.Enviar("GET", "api/cli/fenrofen/otsMensuales").Estado);
            var r = s.Enviar("GET", "api/cli/fenrofen/otsMensuales", null, Sitio.Basic()).Json;
            // other tests' visits of this month may fail; none of the errors is of this contract
            Assert.DoesNotContain("id_contrato = " + contrato + " ", (string)r["descripcion"]);
            // The backticks are needed because the column name holds a dot. One OT numbered 1 is
            // expected, on the equipment, with valorTotal 100.00 (two visits at 50) and both
            // visits pointing at it; a second OT would add a line.
            Assert.Equal("P" + d.u + "-1\t" + d.equipo + "\t100.00\t2", s.Sql("SELECT CONCAT(d.prefijo, '-', d.documento_numero), d.id_equipo, d.valorTotal, COUNT(v.id) FROM doc_documento d "
                + "JOIN cnt_visitaFija v ON v.`id_documento.ot` = d.id WHERE d.id_subtipoDocumento = " + sub + " GROUP BY d.id"));
            Assert.StartsWith("Mantenimiento preventivo del contrato Contrato " + d.u, s.Sql("SELECT motivoServicio FROM doc_documento WHERE id_subtipoDocumento = " + sub));
        }

        [Fact]
        public void Oficinas_DaLasOficinasDelCliente_YSinClienteNoHayDatos()
        {
            var d = new Datos(s);
            // The client has a single office, and its equipment count arrives as the string "1".
            var oficina = s.Enviar("GET", "api/cli/asisb/oficinas/" + d.nit, null, Sitio.Basic()).Json["oficinas"].Single();
            Assert.Equal(d.oficina, (string)oficina["cod_oficina"]);
            Assert.Equal("1", (string)oficina["equipos"]);
            // An unknown nit gives "No hay datos" in descripcion.
            Assert.Equal("No hay datos", (string)s.Enviar("GET", "api/cli/asisb/oficinas/NADA" + d.u, null, Sitio.Basic()).Json["descripcion"]);
        }

        [Fact]
        public void Oficina_DaSusDatosServiciosVisitasYComponentes()
        {
            var d = new Datos(s);
            d.Ot(s);
            // The office detail joins general data, services done, components and preventive
            // visits in one object.
            var r = s.Enviar("GET", "api/cli/asisb/oficinas/" + d.nit + "/" + d.oficina, null, Sitio.Basic()).Json;
            Assert.Equal(d.nit, (string)r["datosGenerales"][0]["nit"]);
            Assert.Equal("OT" + d.u + "-7", (string)r["serviciosPrestados"].Single()["documento_codigo"]);
            Assert.Equal("EQ" + d.u, (string)r["componentes"].Single()["equipo_codigo"]);
            Assert.Empty(r["visitasPreventivas"]);
            // An unknown office code gives an empty JSON object. The cast lets Assert.Empty
            // enumerate its properties.
            Assert.Empty((JObject)s.Enviar("GET", "api/cli/asisb/oficinas/" + d.nit + "/NADA", null, Sitio.Basic()).Json);
        }
    }
}
