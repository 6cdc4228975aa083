/*
 * Runs the api/docs endpoints for creating, listing, confirming and describing documents. Each
 * test first calls Subtipo to add a subtype plus an open NUE and a final CER state, all tagged
 * with the instance's m_clave. Crear then posts one document wrapped in an array under a
 * doc_documento_<type> key and returns the first answer, whose respuesta, codigo, id and
 * descripcion the asserts read. Results are checked through later GET and POST calls and direct
 * SQL on the document tables.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Documentos
{
    [Collection("sitio")]
    public class DocumentosTests
    {
        private readonly Sitio m_sitio;
        private readonly string m_token;
        /// <summary>
        /// Eight uppercase hex characters; xUnit builds a new instance per test, so every test gets
        /// its own suffix for subtypes, states and codes.
        /// </summary>
        private readonly string m_clave = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        /// <summary>
        /// The token is fetched once per test instance and sent on every call.
        /// </summary>
        public DocumentosTests(Sitio sitio) { m_sitio = sitio; m_token = sitio.Token(); }

        /// <summary>A subtype of that kind (code = prefix = unique), with a state NUE_x (open) and CER_x (final); its id.</summary>
        private int Subtipo(int tipo, string nombre)
        {
            // The subtype's name, code and prefix are all this value, so numbered documents come
            // out as prefix-number, e.g. "S<clave>-1".
            string codigo = nombre + m_clave;
            // The select last_insert_id() sits right after the subtype insert, so the parsed
            // result is the subtype's id. The two states belong to the whole type under this
            // test's suffix, not to the subtype.
            return int.Parse(m_sitio.Sql($"insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, subtipoDocumento_codigo, prefijo) values ({tipo}, '{codigo}', '{codigo}', '{codigo}'); select last_insert_id();"
                + $" insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento_codigo, orden, esFinal) values ({tipo}, 'NUE{m_clave}', 1, 0), ({tipo}, 'CER{m_clave}', 2, 1);"));
        }

        private JToken Crear(string tipo, JObject documento)
        {
            // The wrapper key is doc_documento_ followed by the type name; only the first answer
            // is returned.
            var r = m_sitio.Enviar("POST", "api/docs/" + tipo, new JObject { { "doc_documento_" + (tipo == "ot" ? "ot" : tipo), new JArray(documento) } }, m_token);
            return r.Json[0];
        }

        private JObject Documento(string subtipo, string codigo = null) =>
            new JObject { { "subtipodocumento", subtipo + m_clave }, { "estadotipodocumento", "NUE" + m_clave }, { "documento_codigo", codigo } };

        [Fact]
        public void Solicitud_SeCreaConSuNumeroYApareceEnLaBandeja()
        {
            Subtipo(1, "S");
            var doc = Documento("S");
            // With no code key the document gets a generated one.
            doc.Remove("documento_codigo");
            doc["motivoServicio"] = "Falla " + m_clave;
            var r = Crear("solicitud", doc);
            Assert.Equal(200, (int)r["respuesta"]);
            // The first document of a new subtype is numbered 1.
            Assert.Equal("S" + m_clave + "-1", (string)r["codigo"]);
            Assert.Equal("Falla " + m_clave, m_sitio.Sql($"select motivoServicio from doc_documento_solicitud where id = {(int)r["id"]}"));
            var bandeja = (JArray)m_sitio.Enviar("GET", "api/docs/bandejaServicios", null, m_token).Json;
            // The tray shows the document as SOL- followed by its code.
            Assert.Contains(bandeja, f => (int)f["id"] == (int)r["id"] && (string)f["documento_samm"] == $"SOL-S{m_clave}-1");
        }

        [Fact]
        public void Documentos_DeSubtipoDesconocidoRespondenConSuCodigo()
        {
            // Every document type must reject an unknown subtype with 400 and echo back the code
            // that was sent.
            foreach (string tipo in new[] { "solicitud", "ot", "cotizacion", "entrada", "salida", "gasto", "alquiler" })
            {
                var r = Crear(tipo, new JObject { { "subtipodocumento", "NO" + m_clave }, { "documento_codigo", "D" + m_clave } });
                Assert.Equal(400, (int)r["respuesta"]);
                Assert.Equal("D" + m_clave, (string)r["codigo"]);
                Assert.Contains("No existe el subtipo de documento", (string)r["descripcion"]);
            }
            // None of the seven rejected posts left a row.
            Assert.Equal("0", m_sitio.Sql($"select count(*) from doc_documento where documento_codigo = 'D{m_clave}'"));
        }

        [Fact]
        public void OT_GuardaSusAtributosYLosMuestraEnLaListaDeChequeo()
        {
            int subtipo = Subtipo(2, "O");
            // Sql returns both ids separated by a newline; they are split apart just below.
            string ids = m_sitio.Sql($"insert into cat_atributo (atributo, atributo_codigo, tipo) values ('Estado', 'E{m_clave}', 9); select last_insert_id();"
                + $" insert into cat_atributo (atributo, atributo_codigo, tipo) values ('Nota', 'N{m_clave}', 1); select last_insert_id();");
            int lista = int.Parse(ids.Split('\n')[0]), nota = int.Parse(ids.Split('\n')[1]);
            // Malo is inserted with orden 2 before Bueno with orden 1, and only Malo is linked to
            // the Nota attribute as a dependent.
            m_sitio.Sql($"insert into doc_subtipoDocumento_atributo (id_subtipoDocumento, id_atributo, orden) values ({subtipo}, {lista}, 1), ({subtipo}, {nota}, 2);"
                + $" insert into equ_opcionAtributo (id_atributo, opcionAtributo, orden) values ({lista}, 'Malo', 2), ({lista}, 'Bueno', 1);"
                + $" insert into cat_atributo_opcionAtributo (id_opcionAtributo, id_atributo) select id, {nota} from equ_opcionAtributo where id_atributo = {lista} and opcionAtributo = 'Malo';");
            var doc = Documento("O", "OT" + m_clave);
            doc["doc_documentoAtributo"] = new JArray(new JObject { { "atributo_codigo", "N" + m_clave }, { "valor", "revisar" } });
            var r = Crear("ot", doc);
            Assert.Equal("OT" + m_clave, (string)r["codigo"]);
            var chequeo = (JArray)m_sitio.Enviar("GET", "api/docs/listaServicio/" + (int)r["id"], null, m_token).Json;
            // The options come back sorted by orden, not by insertion order.
            Assert.Equal(new[] { "Bueno", "Malo" }, chequeo[0]["opciones"].Select(o => (string)o["opcion"]));
            // Index 1 is Malo, the only option with a dependent attribute.
            Assert.Equal(nota.ToString(), (string)chequeo[0]["opciones"][1]["atributoDependiente"]);
            Assert.Null((string)chequeo[0]["opciones"][0]["atributoDependiente"]);
            Assert.Equal("revisar", (string)chequeo[1]["valor"]);
            // The free-text attribute carries its saved value and no options.
            Assert.Null(chequeo[1]["opciones"]);
            var malo = (JArray)m_sitio.Enviar("GET", "api/docs/listaServicio/abc", null, m_token).Json;
            // A non-numeric id returns an error object with code datoNoExistente instead of
            // failing.
            Assert.Equal("datoNoExistente", (string)malo[0]["codigo"]);
        }

        [Fact]
        public void Cotizacion_SeCreaConSusLineasYSeConsulta()
        {
            Subtipo(3, "C");
            m_sitio.Sql($"insert into cat_atributo (atributo, atributo_codigo) values ('Plazo', 'P{m_clave}')");
            var doc = Documento("C", "COT" + m_clave);
            doc["doc_itemDocumento"] = new JArray(new JObject { { "item_codigo", "R1" }, { "item", "Filtro" }, { "cantidad", 2 }, { "valorUnitario", 10.5 } });
            doc["doc_documentoAtributo"] = new JArray(new JObject { { "atributo_codigo", "P" + m_clave }, { "valor", "30 dias" } });
            var r = Crear("cotizacion", doc);
            var cot = m_sitio.Enviar("GET", "api/docs/cotizacion/" + (int)r["id"], null, m_token).Json["doc_documento_cotizacion"];
            // The total is derived from the lines: 2 × 10.5 = 21.0.
            Assert.Equal(21.0, (double)cot["valorTotal"]);
            Assert.Equal("Filtro", (string)cot["doc_itemDocumento"][0]["item"]);
            Assert.Equal("30 dias", (string)cot["doc_documentoAtributo"][0]["valor"]);
            var no = m_sitio.Enviar("GET", "api/docs/cotizacion/0", null, m_token).Json;
            // Id 0 returns the message text rather than an empty document.
            Assert.Equal("No existe la cotizacion", (string)no["descripcion"]);
        }

        [Fact]
        public void EntradaGastoYAlquiler_SeNumeranPorSubtipo()
        {
            // Each tuple holds the type id, the route name and the subtype prefix.
            foreach (var tipo in new[] { Tuple.Create(4, "entrada", "E"), Tuple.Create(6, "gasto", "G"), Tuple.Create(7, "alquiler", "A") })
            {
                Subtipo(tipo.Item1, tipo.Item3);
                var primero = Crear(tipo.Item2, Documento(tipo.Item3));
                var segundo = Crear(tipo.Item2, Documento(tipo.Item3));
                Assert.Equal(200, (int)segundo["respuesta"]);
                // The second document of a subtype gets number 2; its code is the last word of
                // descripcion.
                Assert.Equal($"{tipo.Item3}{m_clave}-2", ((string)segundo["descripcion"]).Split(' ').Last());
                // The first document has its row in the type's own table, doc_documento_<route>.
                Assert.Equal("1", m_sitio.Sql($"select count(*) from doc_documento_{tipo.Item2} where id = {(int)primero["id"]}"));
            }
        }

        [Fact]
        public void Salida_AlimentaLosRepuestosSugeridosDeLaOT()
        {
            Subtipo(5, "R");
            Subtipo(2, "T");
            // A random equipment id, shared by the output and the OT so the suggested parts can
            // only come from this test.
            int equipo = new Random().Next(100000, 999999);
            var salida = Documento("R");
            salida["id_equipo"] = equipo;
            salida["doc_itemDocumento"] = new JArray(new JObject { { "item_codigo", "F" + m_clave }, { "item", "Filtro" }, { "cantidad", 3 } });
            Assert.Equal(200, (int)Crear("salida", salida)["respuesta"]);
            var ot = Documento("T");
            ot["id_equipo"] = equipo;
            int idOt = (int)Crear("ot", ot)["id"];
            // The suggested parts for an OT come from earlier outputs of the same equipment, with
            // item code and quantity 3 carried over.
            var repuestos = (JArray)m_sitio.Enviar("GET", "api/docs/listarRepuestos/" + idOt, null, m_token).Json;
            Assert.Equal("F" + m_clave, (string)repuestos.Single()["item_codigo"]);
            Assert.Equal(3.0, (double)repuestos.Single()["cantidad"]);
        }

        [Fact]
        public void Enviar_ListaLosDocumentosDelSubtipoYEstadoConSusLineas()
        {
            Subtipo(3, "V");
            var doc = Documento("V", "V" + m_clave);
            doc["doc_itemDocumento"] = new JArray(new JObject { { "item_codigo", "L1" }, { "cantidad", 1 }, { "valorUnitario", 5 } });
            int id = (int)Crear("cotizacion", doc)["id"];
            // The query is given by subtype code and state code; each match comes back with its
            // lines.
            var r = m_sitio.Enviar("POST", "api/docs/enviar", new JObject { { "consultar", new JObject { { "subtipodocumento", "V" + m_clave }, { "estadotipodocumento", "NUE" + m_clave } } } }, m_token).Json;
            Assert.Equal(id, (int)r["doc_documento"].Single()["id"]);
            // A quotation shows as COT- followed by its subtype prefix and number.
            Assert.Equal($"COT-V{m_clave}-1", (string)r["doc_documento"][0]["documento_samm"]);
            Assert.Equal("L1", (string)r["doc_documento"][0]["doc_itemDocumento"].Single()["item_codigo"]);
            // a document of theirs with no number yet goes out with a null number
            m_sitio.Sql($"insert into doc_documento (id_subtipoDocumento, id_estadoTipoDocumento) select id_subtipoDocumento, id_estadoTipoDocumento from doc_documento where id = {id}");
            var sinNumero = m_sitio.Enviar("POST", "api/docs/enviar", new JObject { { "consultar", new JObject { { "subtipodocumento", "V" + m_clave }, { "estadotipodocumento", "NUE" + m_clave } } } }, m_token).Json;
            // The copied row comes second in the list, and its number is JSON null.
            Assert.Equal(JTokenType.Null, sinNumero["doc_documento"][1]["documento_numero"].Type);
            var vacio = m_sitio.Enviar("POST", "api/docs/enviar", new JObject { { "consultar", new JObject { { "subtipodocumento", "V" + m_clave }, { "estadotipodocumento", "CER" + m_clave } } } }, m_token).Json;
            // A state with no documents still answers 200.
            Assert.Equal(200, (int)vacio["respuesta"]);
            var sinCampo = m_sitio.Enviar("POST", "api/docs/enviar", new JObject { { "consultar", new JObject { { "subtipodocumento", "V" } } } }, m_token).Json;
            // A query without estadotipodocumento answers 400.
            Assert.Equal(400, (int)sinCampo["respuesta"]);
        }

        [Fact]
        public void EnviarPorGet_SinCuerpoRespondeElError()
        {
            var r = m_sitio.Enviar("GET", "api/docs/enviar", null, m_token).Json;
            // A GET with no body returns id 0 and a status other than 200.
            Assert.Equal(0, (int)r["id"]);
            Assert.NotEqual(200, (int)r["respuesta"]);
        }

        [Fact]
        public void Confirma_MueveElEstadoDeLaOTYLaSacaDeLaBandeja()
        {
            Subtipo(2, "K");
            int id = (int)Crear("ot", Documento("K", "K" + m_clave))["id"];
            // Three items: a valid one by document code, one whose number -99 matches nothing, and
            // one with no codigo_estado; only the first succeeds.
            var r = m_sitio.Enviar("POST", "api/docs/confirma", new JObject { { "documentos", new JArray(
                new JObject { { "codigo_estado", "CER" + m_clave }, { "mensaje", "terminada" }, { "documento_codigo", "K" + m_clave }, { "email", "jefe@local.test" } },
                new JObject { { "codigo_estado", "CER" + m_clave }, { "mensaje", "x" }, { "documento_samm", "OT-K" + m_clave + "-99" } },
                new JObject { { "mensaje", "x" }, { "documento_codigo", "K" + m_clave } }) } }, m_token).Json;
            Assert.Equal($"OT-K{m_clave}-1", (string)r["confirmaciones_ok"].Single()["documento_samm"]);
            Assert.Equal(2, ((JArray)r["confirmaciones_error"]).Count);
            // The document moves to the CER state and keeps the message in mensajeEstado.
            Assert.Equal($"CER{m_clave}\tterminada", m_sitio.Sql($"select e.estadoTipoDocumento_codigo, d.mensajeEstado from doc_documento d join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento where d.id = {id}"));
            // The email sent with the item is stored on the history row carrying its message.
            Assert.Equal("jefe@local.test", m_sitio.Sql($"select email from doc_documento_estadoTipoDocumento where id_documento = {id} and mensaje = 'terminada'"));
            var bandeja = (JArray)m_sitio.Enviar("GET", "api/docs/bandejaServicios", null, m_token).Json;
            // Once the document is in the final CER state, it no longer appears in the tray.
            Assert.DoesNotContain(bandeja, f => (int)f["id"] == id);
        }

        [Fact]
        public void Confirma_ItemSinCorreoNiMensaje_CambiaSuEstadoSinLosCorreosDelAnterior()
        {
            Subtipo(2, "M");
            // Two OTs: A is confirmed with a message and email, B with neither, in that order in
            // one call.
            int a = (int)Crear("ot", Documento("M", "MA" + m_clave))["id"], b = (int)Crear("ot", Documento("M", "MB" + m_clave))["id"];
            var r = m_sitio.Enviar("POST", "api/docs/confirma", new JObject { { "documentos", new JArray(
                new JObject { { "codigo_estado", "CER" + m_clave }, { "mensaje", "lista" }, { "documento_codigo", "MA" + m_clave }, { "email", "jefe@local.test" } },
                new JObject { { "codigo_estado", "CER" + m_clave }, { "documento_codigo", "MB" + m_clave } }) } }, m_token).Json;
            Assert.Equal(2, ((JArray)r["confirmaciones_ok"]).Count);
            Assert.Equal("jefe@local.test", m_sitio.Sql($"select max(email) from doc_documento_estadoTipoDocumento where id_documento = {a}"));
            // B's history has no email, so the values from A's item were not carried over.
            Assert.Equal("", m_sitio.Sql($"select coalesce(max(email), '') from doc_documento_estadoTipoDocumento where id_documento = {b}"));
        }

        [Fact]
        public void Confirma_AprobarCotizacionCreaLaOTDeSELVIRO()
        {
            Subtipo(3, "Q");
            // These two rows use fixed codes shared by all runs, so each is inserted only when
            // missing.
            m_sitio.Sql($"insert into doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento_codigo) select 3, 'APROBACION COTIZACION CLARO' from dual where not exists (select 1 from doc_estadoTipoDocumento where id_tipoDocumento = 3 and estadoTipoDocumento_codigo = 'APROBACION COTIZACION CLARO');"
                + " insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento_codigo, prefijo) select 2, 'SELVIRO', 'SV' from dual where not exists (select 1 from doc_subtipoDocumento where subtipoDocumento_codigo = 'SELVIRO');");
            var doc = Documento("Q");
            doc["doc_itemDocumento"] = new JArray(new JObject { { "item_codigo", "Q1" }, { "cantidad", 4 }, { "valorUnitario", 2 } });
            int id = (int)Crear("cotizacion", doc)["id"];
            var r = m_sitio.Enviar("POST", "api/docs/confirma", new JObject { { "documentos", new JArray(
                new JObject { { "codigo_estado", "APROBACION COTIZACION CLARO" }, { "mensaje", "aprobada" }, { "documento_samm", $"COT-Q{m_clave}-1" } }) } }, m_token).Json;
            Assert.Single((JArray)r["confirmaciones_ok"]);
            // Approval creates an OT linked through id_documento_origen whose total comes from the
            // lines: 4 × 2 = 8.00.
            Assert.Equal("8.00", m_sitio.Sql($"select valorTotal from doc_documento_ot where id_documento_origen = {id}"));
        }

        [Fact]
        public void Campos_ListaLosAtributosDelSubtipo()
        {
            int subtipo = Subtipo(1, "F");
            // The attribute is linked to the subtype as required, obligatorio 1.
            m_sitio.Sql($"insert into cat_atributo (atributo, atributo_codigo) values ('Piso', 'PI{m_clave}'); insert into doc_subtipoDocumento_atributo (id_subtipoDocumento, id_atributo, obligatorio) values ({subtipo}, last_insert_id(), 1);");
            var r = m_sitio.Enviar("GET", "api/docs/campos/" + subtipo, null, m_token).Json;
            Assert.Equal("PI" + m_clave, (string)r["campos"].Single()["atributo_codigo"]);
            Assert.True((bool)r["campos"][0]["obligatorio"]);
            // A non-numeric subtype id answers 400.
            Assert.Equal(400, (int)m_sitio.Enviar("GET", "api/docs/campos/x", null, m_token).Json["respuesta"]);
        }

        [Fact]
        public void Evaluaciones_DevuelvePreguntasYOpcionesEnOrden()
        {
            int subtipo = Subtipo(2, "EV");
            // P2 is inserted before P1, so @p holds P1's id; its options N with orden 2 and S with
            // orden 1 are also inserted out of order.
            m_sitio.Sql($"insert into doc_evaluacion (id_subtipoDocumento, evaluacion, evaluacion_codigo) values ({subtipo}, 'Satisfaccion', 'SAT{m_clave}'); set @e = last_insert_id();"
                + " insert into doc_pregunta (id_evaluacion, pregunta, pregunta_codigo, orden) values (@e, 'Segunda', 'P2', 2); insert into doc_pregunta (id_evaluacion, pregunta, pregunta_codigo, orden) values (@e, 'Primera', 'P1', 1); set @p = last_insert_id();"
                + " insert into doc_opcionRespuesta (id_pregunta, opcionRespuesta, opcionRespuesta_codigo, orden, valor) values (@p, 'No', 'N', 2, 0), (@p, 'Si', 'S', 1, 10);");
            var r = m_sitio.Enviar("GET", "api/docs/evaluaciones/" + subtipo, null, m_token).Json;
            var evaluacion = r["evaluaciones"].Single();
            Assert.Equal("SAT" + m_clave, (string)evaluacion["codigo"]);
            // Questions and their options come back sorted by orden.
            Assert.Equal(new[] { "P1", "P2" }, evaluacion["preguntas"].Select(p => (string)p["codigo"]));
            Assert.Equal(new[] { "S", "N" }, evaluacion["preguntas"][0]["opcResp"].Select(o => (string)o["codigo"]));
        }
    }
}
