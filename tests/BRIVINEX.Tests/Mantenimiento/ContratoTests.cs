/*
 * Drives the maintenance-contract flow end to end. A contract is seeded by SQL together with its
 * equipment, document subtypes and initial states. Visits are then projected through
 * proyectarVisitasPeriodicas, and work orders are created from them, totalled, re-stated and
 * grouped into a request. The api/cnt calls authenticate with Sitio.Basic(), and a token is shown
 * to get 401 there. The helpers must run in order: f_tup_contrato, then f_jtk_proyectar, then
 * f_arr_visitas to read visit ids before any OT is created.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Mantenimiento
{
    [Collection("sitio")]
    public class ContratoTests
    {
        private readonly Sitio m_sitio;
        public ContratoTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// The prefix plus eight hex characters, so contract numbers and serials differ on every
        /// call.
        /// </summary>
        private static string f_str_unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>A contract (OT subtype, request subtype when asked) on a new equipment, ending 2027-06-30; returns its number and the equipment serial.</summary>
        private (string, string) f_tup_contrato(bool p_bol_conSubtipoOT = true, bool p_bol_conSolicitud = false)
        {
            // numero is both the contract number and the OT subtype prefix, which is why OT codes
            // read "<numero> - 1"; the request subtype uses "S" followed by numero.
            string numero = f_str_unico("C"), serial = f_str_unico("S");
            // One batch seeds equipment at branch 7 on "Piso 2", an OT subtype of document type 2,
            // a request subtype of type 1, and a 'NUE' state of order 1 for each type. Passing 0
            // instead of @ot or @sol leaves the contract without that subtype.
            m_sitio.Sql($@"insert into equ_equipo (equipo, equipo_serial, id_sucursal, ubicacion) values ('Compresor', '{serial}', 7, 'Piso 2');
                insert into doc_subtipoDocumento (subtipoDocumento, id_tipoDocumento, prefijo) values ('OT', 2, '{numero}'); set @ot = last_insert_id();
                insert into doc_subtipoDocumento (subtipoDocumento, id_tipoDocumento, prefijo) values ('Solicitud', 1, 'S{numero}'); set @sol = last_insert_id();
                insert into doc_estadoTipoDocumento (estadoTipoDocumento_codigo, id_tipoDocumento, orden) values ('NUE', 2, 1), ('NUE', 1, 1);
                insert into cnt_contrato (contrato, id_subtipoDocumento, id_subtipoDocumento_solicitud, fechaFin_ff)
                values ('{numero}', {(p_bol_conSubtipoOT ? "@ot" : "0")}, {(p_bol_conSolicitud ? "@sol" : "0")}, '2027-06-30');");
            return (numero, serial);
        }

        private JToken f_jtk_proyectar(params JObject[] p_arr_items)
        {
            // The body is a bare array of items, not wrapped in a table key; the answer holds
            // respuesta and a log entry per item, in sending order.
            return m_sitio.Enviar("POST", "api/cnt/proyectarVisitasPeriodicas", new JArray(p_arr_items), Sitio.Basic()).Json;
        }

        /// <summary>
        /// By default this builds a monthly ("M") plan with period 1 on day 15, starting in January
        /// with DiaHabil "S"; weekly plans pass "S" as tipo and a weekday name as dia.
        /// </summary>
        private static JObject f_job_item(string numero, string serial, string fecha = "2027-01-10", string tipo = "M", double periodo = 1, string dia = "15")
        {
            return new JObject { { "NumeroContrato", numero }, { "SerialEquipo", serial }, { "TipoPeriodo", tipo }, { "Periodo", periodo }, { "FechaInicial", fecha }, { "DiaHabil", "S" }, { "Dia", dia }, { "Estrategia", 1 } };
        }

        private int[] f_arr_visitas(string numero)
        {
            // Returns the ids of the contract's active visits, oldest first; an empty result would
            // make int.Parse throw, so callers need at least one projected visit.
            return m_sitio.Sql($"select v.id from cnt_visitaFija v join cnt_contratoEquipo ce on ce.id = v.id_contratoEquipo join cnt_contrato c on c.id = ce.id_contrato where c.contrato = '{numero}' and v.active = 1 order by v.fecha_ff")
                .Split('\n').Select(int.Parse).ToArray();
        }

        private JToken f_jtk_crearOTs(bool unificar, int[] todas, params int[] visitas)
        {
            // visitas are the visits that get an OT; when unificar is true, allVisitas lists the
            // candidates that may be linked to the same OT.
            return m_sitio.Enviar("POST", "api/cnt/ot/visita", new JObject { { "unificar", unificar }, { "allVisitas", new JArray(todas) }, { "visitas", new JArray(visitas) } }, Sitio.Basic()).Json;
        }

        [Fact]
        public void ProyectarVisitas_CreaUnaPorPeriodoHastaElFinDelContrato_YRechazaContratoDesconocido()
        {
            var (numero, serial) = f_tup_contrato();
            // The three items are a valid pair, an unknown contract and an unknown serial; each is
            // answered separately in the log while the overall respuesta stays 200.
            var r = f_jtk_proyectar(f_job_item(numero, serial), f_job_item("NO" + numero, serial), f_job_item(numero, "NO" + serial));
            Assert.Equal(200, (int)r["respuesta"]);
            // Monthly from January up to the contract's end in June gives six visits.
            Assert.Equal("ok|6 visitas proyectadas", (string)r["log"][0]["Resultado"]);
            Assert.Equal("noexist|No existe el contrato NO" + numero, (string)r["log"][1]["Resultado"]);
            Assert.Equal("noexist|No existe el equipo NO" + serial, (string)r["log"][2]["Resultado"]);
            // the 15th of each month, May's falling on a Saturday moved to Monday the 17th
            Assert.Equal("2027-01-15,2027-02-15,2027-03-15,2027-04-15,2027-05-17,2027-06-15",
                string.Join(",", m_sitio.Sql($"select date_format(v.fecha_ff, '%Y-%m-%d') from view_cnt_visitaFija v join cnt_contrato c on c.id = v.cnt_contratoEquipo_id_contrato where c.contrato = '{numero}' and v.active = 1 order by v.fecha_ff").Split('\n')));
        }

        [Fact]
        public void ProyectarDeNuevo_ReemplazaLasVisitasSinOT_YConservaLasQueTienen()
        {
            var (numero, serial) = f_tup_contrato();
            f_jtk_proyectar(f_job_item(numero, serial));
            // The earliest visit gets an OT before the contract is projected again.
            int conOT = f_arr_visitas(numero)[0];
            f_jtk_crearOTs(false, new int[0], conOT);

            // every 8 weeks from Friday 2027-01-01, on Mondays
            var r = f_jtk_proyectar(f_job_item(numero, serial, "2027-01-01", "S", 8, "lunes"));
            // Starting on the first Monday after the start date, every 56 days, four visits fit
            // before the contract ends.
            Assert.Equal("ok|4 visitas proyectadas", (string)r["log"][0]["Resultado"]);
            Assert.Equal(new DateTime(2027, 1, 4), (DateTime)r["log"][0]["Visitas"][0]);
            // The four new visits plus the one kept for its OT make five, so the earlier visits
            // without an OT were replaced.
            Assert.Equal(5, f_arr_visitas(numero).Length);
            Assert.Contains(conOT, f_arr_visitas(numero));
            // Projecting again reuses the single contract-equipment row.
            Assert.Equal("1", m_sitio.Sql($"select count(distinct ce.id) from cnt_contratoEquipo ce join cnt_contrato c on c.id = ce.id_contrato where c.contrato = '{numero}'"));
            // the first projection again: the date of the visit with an OT is not projected twice (2027-01-04 stays, before the first date)
            Assert.Equal("ok|5 visitas proyectadas", (string)f_jtk_proyectar(f_job_item(numero, serial))["log"][0]["Resultado"]);
            // Six monthly dates less the one already holding an OT gives five; adding the kept OT
            // visit and the earlier Monday visit gives seven.
            Assert.Equal(7, f_arr_visitas(numero).Length);
            // An unknown TipoPeriodo is answered with a Resultado starting with "schema|".
            Assert.Equal("schema|", ((string)f_jtk_proyectar(f_job_item(numero, serial, tipo: "X"))["log"][0]["Resultado"]).Substring(0, 7));
        }

        [Fact]
        public void CrearOTVisita_UnaOTPorVisitaConLosDatosDelEquipo_LaSegundaVezEsInfo()
        {
            var (numero, serial) = f_tup_contrato();
            f_jtk_proyectar(f_job_item(numero, serial));
            int[] visitas = f_arr_visitas(numero);
            // Without unificar, each visit gets its own OT, numbered 1 and 2 after the contract
            // prefix.
            var ots = f_jtk_crearOTs(false, new int[0], visitas[0], visitas[1])["ots"];
            Assert.Equal(new[] { numero + " - 1", numero + " - 2" }, ots.Select(o => (string)o["codigo"]).ToArray());
            int ot = (int)ots[0]["id"];
            // The visit stores its OT's id in the backquoted column `id_documento.ot`.
            Assert.Equal(ot.ToString(), m_sitio.Sql($"select `id_documento.ot` from cnt_visitaFija where id = {visitas[0]}"));
            // The OT takes document type 2, the equipment's branch and location, and the visit's
            // date.
            Assert.Equal("2\t7\tPiso 2\t2027-01-15 00:00:00", m_sitio.Sql($"select doc_subtipoDocumento_id_tipoDocumento, id_sucursal, direccionUbicacion, fecha_fh from view_doc_documento where id = {ot}"));

            var otraVez = f_jtk_crearOTs(false, new int[0], visitas[0])["ots"][0];
            // Asking again for a visit that has an OT answers 201 with the existing id instead of
            // creating another.
            Assert.Equal(201, (int)otraVez["respuesta"]);
            Assert.Equal(ot, (int)otraVez["id"]);
        }

        [Fact]
        public void CrearOTVisita_UnificadaLigaLasVisitasDelMismoEquipoYContrato_YSinSubtipoEsError()
        {
            var (numero, serial) = f_tup_contrato();
            f_jtk_proyectar(f_job_item(numero, serial));
            int[] visitas = f_arr_visitas(numero);
            // One OT is asked for visits[0], with the first three visits as candidates; all three
            // end up linked to it.
            var ot = f_jtk_crearOTs(true, visitas.Take(3).ToArray(), visitas[0])["ots"][0];
            Assert.Equal(200, (int)ot["respuesta"]);
            Assert.Equal("3", m_sitio.Sql($"select count(*) from cnt_visitaFija where `id_documento.ot` = {(int)ot["id"]}"));
            // a visit of the list that already has its OT keeps it
            int propia = (int)f_jtk_crearOTs(false, new int[0], visitas[3])["ots"][0]["id"];
            // visits[3] already has its own OT, so unifying it with visits[4] leaves that link
            // unchanged.
            f_jtk_crearOTs(true, new[] { visitas[3], visitas[4] }, visitas[4]);
            Assert.Equal(propia.ToString(), m_sitio.Sql($"select `id_documento.ot` from cnt_visitaFija where id = {visitas[3]}"));

            var (sinSubtipo, serial2) = f_tup_contrato(p_bol_conSubtipoOT: false);
            f_jtk_proyectar(f_job_item(sinSubtipo, serial2));
            // The contract seeded without an OT subtype is refused with 401 and a message naming
            // it.
            var error = f_jtk_crearOTs(false, new int[0], f_arr_visitas(sinSubtipo)[0])["ots"][0];
            Assert.Equal(401, (int)error["respuesta"]);
            Assert.Contains("No es valido crear la OT para el contrato " + sinSubtipo, (string)error["descripcion"]);
        }

        [Fact]
        public void PostCrearOt_AgregaLosItemsDelContratoYTotaliza_PorVisitaOPorProcedimiento()
        {
            var (numero, serial) = f_tup_contrato();
            f_jtk_proyectar(f_job_item(numero, serial));
            // Each contract-equipment row is valued at 150, which is the base of the totals below.
            m_sitio.Sql($"update cnt_contratoEquipo ce join cnt_contrato c on c.id = ce.id_contrato set ce.valor = 150 where c.contrato = '{numero}'");
            int[] visitas = f_arr_visitas(numero);
            int ot1 = (int)f_jtk_crearOTs(false, new int[0], visitas[0])["ots"][0]["id"];
            int ot2 = (int)f_jtk_crearOTs(true, new[] { visitas[1], visitas[2] }, visitas[1])["ots"][0]["id"];

            // With the parameter absent, the OT of one visit totals 150, and motivoServicio lists
            // that visit's date.
            m_sitio.Sql("delete from gen_parametroGeneral where parametroGeneral = 'planearOTpreventivaConSP'");
            var r = m_sitio.Enviar("POST", "api/cnt/postCrearOt", new JObject { { "visitas", new JArray(visitas[0]) }, { "ots", new JArray(ot1) } }, Sitio.Basic()).Json;
            Assert.Equal(200, (int)r["respuesta"]);
            Assert.Equal("150.00\tMantenimiento preventivo del contrato " + numero + ", visitas: 2027-01-15", m_sitio.Sql($"select valorTotal, motivoServicio from doc_documento where id = {ot1}"));

            m_sitio.Sql("insert into gen_parametroGeneral (parametroGeneral, modulo, valor) values ('planearOTpreventivaConSP', 'cnt', '1')");
            // With planearOTpreventivaConSP set to 1, the unified OT of two visits gets two items
            // and totals 300 even with an empty visitas list; the parameter is deleted right after
            // so other tests find it absent.
            m_sitio.Enviar("POST", "api/cnt/postCrearOt", new JObject { { "visitas", new JArray() }, { "ots", new JArray(ot2) } }, Sitio.Basic());
            m_sitio.Sql("delete from gen_parametroGeneral where parametroGeneral = 'planearOTpreventivaConSP'");
            Assert.Equal("300.00", m_sitio.Sql($"select valorTotal from doc_documento where id = {ot2}"));
            Assert.Equal("2", m_sitio.Sql($"select count(*) from doc_itemDocumento where id_documento = {ot2}"));
        }

        [Fact]
        public void CambiarEstado_ReaplicaElEstadoDelDocumento_YUnoDesconocidoNoExiste()
        {
            var (numero, serial) = f_tup_contrato();
            f_jtk_proyectar(f_job_item(numero, serial));
            int ot = (int)f_jtk_crearOTs(false, new int[0], f_arr_visitas(numero)[0])["ots"][0]["id"];
            var r = m_sitio.Enviar("POST", "api/cnt/cambiarEstado", new JObject { { "id_doc", ot } }, Sitio.Basic()).Json;
            Assert.Equal(200, (int)r["respuesta"]);
            // After re-applying, the document has exactly one state row.
            Assert.Equal("1", m_sitio.Sql($"select count(*) from doc_documento_estadoTipoDocumento where id_documento = {ot}"));

            var desconocido = m_sitio.Enviar("POST", "api/cnt/cambiarEstado", new JObject { { "id_doc", 0 } }, Sitio.Basic()).Json;
            // id_doc 0 matches no document, and the answer's descripcion starts with "noexist|".
            Assert.Equal("noexist|No existe el documento", (string)desconocido["descripcion"]);
        }

        [Fact]
        public void AgruparOTsXSol_CreaLaSolicitudDelContratoYLeLigaSusVisitas()
        {
            var (numero, serial) = f_tup_contrato(p_bol_conSolicitud: true);
            f_jtk_proyectar(f_job_item(numero, serial));
            int[] visitas = f_arr_visitas(numero);
            int ot1 = (int)f_jtk_crearOTs(false, new int[0], visitas[0])["ots"][0]["id"];
            int ot2 = (int)f_jtk_crearOTs(false, new int[0], visitas[1])["ots"][0]["id"];

            // The body is a bare array of OT ids.
            var r = m_sitio.Enviar("POST", "api/cnt/otXSol", new JArray(ot1, ot2), Sitio.Basic()).Json;
            Assert.Equal("Ok", (string)r["descripcion"]);
            // distinct must yield a single id, meaning both visits point to the same request.
            string solicitud = m_sitio.Sql($"select distinct `id_documento.solicitud` from cnt_visitaFija where id in ({visitas[0]}, {visitas[1]})");
            // The request is document type 1 with the "S" prefix of this contract and number 1,
            // being the first document of its new subtype.
            Assert.Equal("1\tS" + numero + "\t1", m_sitio.Sql($"select doc_subtipoDocumento_id_tipoDocumento, prefijo, documento_numero from view_doc_documento where id = {solicitud}"));
            // The same route refuses a token with 401 Unauthorized.
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, m_sitio.Enviar("POST", "api/cnt/otXSol", new JArray(ot1), m_sitio.Token()).Estado);
        }
    }
}
