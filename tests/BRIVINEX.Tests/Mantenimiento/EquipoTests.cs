/*
 * Exercises the equipment endpoints under api/equ through the shared Sitio. Each test makes its
 * own rows with random serials or codes, calls the API with a token, and then checks both the JSON
 * reply and the rows read back through m_sitio.Sql. f_tup_equipoConAtributos seeds a catalogue
 * with one variable and one non-variable attribute in SQL, then creates an equipment of that
 * catalogue through the API, so attribute tests start from known ids. Batch endpoints answer one
 * status per element, so tests put a valid and an invalid element in one request and check each
 * position.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Mantenimiento
{
    /// <summary>
    /// Classes in the 'sitio' collection get the same Sitio through their constructor, and xUnit
    /// runs them one after another rather than in parallel.
    /// </summary>
    [Collection("sitio")]
    public class EquipoTests
    {
        private readonly Sitio m_sitio;
        public EquipoTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// The prefix is followed by the first 10 hex digits of a fresh GUID, so "S" gives an
        /// 11-character value. This keeps rows from different tests and runs apart in the shared
        /// database.
        /// </summary>
        private static string f_str_unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>A catalogue with a variable and a characteristic attribute, and an equipment of it; returns (equipment id, serial, variable, characteristic).</summary>
        private (int, string, int, int) f_tup_equipoConAtributos()
        {
            // The script runs as one batch: the session variables @c, @v and @k keep each
            // last_insert_id for the link rows. The final select returns the three ids separated
            // by tabs, which are parsed into ids[0..2].
            string codigo = f_str_unico("C");
            var ids = m_sitio.Sql($@"insert into cat_catalogo (catalogo, codigoInventario) values ('Compresor', '{codigo}'); set @c = last_insert_id();
                insert into cat_atributo (atributo, atributo_codigo, esVariable) values ('Presion', '{codigo}P', 1); set @v = last_insert_id();
                insert into cat_atributo (atributo, atributo_codigo, esVariable) values ('Color', '{codigo}C', 0); set @k = last_insert_id();
                insert into cat_catalogo_atributo (id_catalogo, id_atributo, orden) values (@c, @v, 1), (@c, @k, 2);
                select @c, @v, @k;").Split('\t').Select(int.Parse).ToArray();
            string serial = f_str_unico("S");
            // The new equipment's id is read from the first element of the per-item reply array.
            var r = m_sitio.Enviar("POST", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", serial }, { "equipo", "Compresor" }, { "id_catalogo_equipo", ids[0] } }) } }, m_sitio.Token());
            return ((int)r.Json[0]["id"], serial, ids[1], ids[2]);
        }

        [Fact]
        public void CrearEquipo_LoEncuentraGetPorSerial_YUnSerialDesconocidoEsError()
        {
            string serial = f_str_unico("S");
            // The second element has no equipo_serial and must fail alone with 400, while the
            // first element is still created.
            var r = m_sitio.Enviar("POST", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", serial }, { "equipo", "Bomba" }, { "ubicacion", "Piso 2" } }, new JObject { { "equipo", "sin serial" } }) } }, m_sitio.Token());
            Assert.Equal(200, (int)r.Json[0]["respuesta"]);
            Assert.Equal("Bomba", (string)r.Json[0]["descripcion"]);
            Assert.Equal(400, (int)r.Json[1]["respuesta"]);

            var equipo = m_sitio.Enviar("GET", "api/equ/equipo/" + serial, null, m_sitio.Token()).Json["equ_equipo"];
            Assert.Equal((int)r.Json[0]["id"], (int)equipo["id"]);
            Assert.Equal("Piso 2", (string)equipo["ubicacion"]);
            // The imagen field comes back as a JPEG data URI even though the request sent no
            // image.
            Assert.StartsWith("data:image/jpeg;base64,", (string)equipo["imagen"]);
            // _resaltados names exactly the two non-serial fields this test filled.
            Assert.Equal("equipo,ubicacion", (string)equipo["_resaltados"]);

            // An unknown serial is reported in the body with respuesta 400 rather than through the
            // HTTP status.
            var desconocido = m_sitio.Enviar("GET", "api/equ/equipo/" + f_str_unico("NO"), null, m_sitio.Token());
            Assert.Equal(400, (int)desconocido.Json["respuesta"]);
            Assert.Equal("No existe el equipo", (string)desconocido.Json["descripcion"]);
        }

        [Fact]
        public void ActualizarEquipo_CambiaLaFilaYUnSerialDesconocidoEs404()
        {
            string serial = f_str_unico("S");
            m_sitio.Enviar("POST", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", serial }, { "equipo", "Bomba" } }) } }, m_sitio.Token());
            // The second element uses the serial with "x" appended, which does not exist, so only
            // that element gets 404.
            var r = m_sitio.Enviar("PUT", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", serial }, { "nombreContacto", "Ana" } }, new JObject { { "equipo_serial", serial + "x" } }) } }, m_sitio.Token());
            Assert.Equal(200, (int)r.Json[0]["respuesta"]);
            Assert.Equal(404, (int)r.Json[1]["respuesta"]);
            Assert.Equal("Ana", m_sitio.Sql($"select nombreContacto from equ_equipo where equipo_serial = '{serial}'"));

            // POST of an existing serial updates it instead of adding another
            m_sitio.Enviar("POST", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", serial }, { "equipo", "Bomba 2" } }) } }, m_sitio.Token());
            // A count of 1 shows that the second POST changed the existing row. Sql joins columns
            // with a tab, hence "1\tBomba 2".
            Assert.Equal("1\tBomba 2", m_sitio.Sql($"select count(*), max(equipo) from equ_equipo where equipo_serial = '{serial}'"));
        }

        [Fact]
        public void Campos_ListaLasColumnasYLosAtributosDelModelo()
        {
            var (id, serial, variable, caracteristica) = f_tup_equipoConAtributos();
            // The catalogue id is read back from the row because the helper does not return it.
            int catalogo = int.Parse(m_sitio.Sql($"select id_catalogo_equipo from equ_equipo where id = {id}"));
            var r = m_sitio.Enviar("GET", "api/equ/campos/" + catalogo, null, m_sitio.Token()).Json;
            Assert.Contains(r["principales"], c => (string)c["campo"] == "equipo_serial");
            // The attributes come back in the 'orden' sequence seeded by the helper: the variable
            // first (1), then the characteristic (2).
            Assert.Equal(new[] { variable, caracteristica }, r["atributos"].Select(a => (int)a["id"]).ToArray());

            var fijo = m_sitio.Enviar("GET", "api/equ/campos", null, m_sitio.Token()).Json;
            Assert.Contains(fijo["principales"], c => (string)c["campo"] == "equipo_serial");
            // A non-numeric catalogue id is rejected with respuesta 400.
            Assert.Equal(400, (int)m_sitio.Enviar("GET", "api/equ/campos/abc", null, m_sitio.Token()).Json["respuesta"]);
        }

        [Fact]
        public void RegistrarVariable_GuardaCadaLecturaYRechazaEquipoDesconocido()
        {
            var (id, serial, variable, caracteristica) = f_tup_equipoConAtributos();
            // The third reading uses id_equipo 0, which matches no equipment.
            var r = m_sitio.Enviar("POST", "api/equ/registrarVariable", new JArray(
                new JObject { { "id_equipo", id }, { "id_atributo", variable }, { "equipoAtributo", "12.5" } },
                new JObject { { "id_equipo", id }, { "id_atributo", variable }, { "equipoAtributo", "13" } },
                new JObject { { "id_equipo", 0 }, { "id_atributo", variable }, { "equipoAtributo", "1" } }), m_sitio.Token()).Json["respuesta"];
            // The statuses are sorted before comparing, so only the mix 200, 200, 404 is checked
            // and not the reply order.
            Assert.Equal(new[] { 200, 200, 404 }, r.Select(x => (int)x["respuesta"]).OrderBy(x => x).ToArray());
            // Both readings of the variable attribute are kept as separate rows, so readings build
            // a history.
            Assert.Equal("2", m_sitio.Sql($"select count(*) from equ_equipoAtributo where id_equipo = {id} and id_atributo = {variable}"));
        }

        [Fact]
        public void GuardarCaracteristica_ConservaUnValorPorAtributo_QueMuestranChecklistYEquipo()
        {
            var (id, serial, variable, caracteristica) = f_tup_equipoConAtributos();
            foreach (string color in new[] { "rojo", "azul" })
            {
                var r = m_sitio.Enviar("POST", "api/equ/guardarCaracteristica", new JArray(new JObject { { "id_equipo", id }, { "id_atributo", caracteristica }, { "equipoAtributo", color } }), m_sitio.Token());
                Assert.Equal(200, (int)r.Json["respuesta"][0]["respuesta"]);
            }
            // Saving the same characteristic twice leaves one row holding the last value, "azul".
            Assert.Equal("1\tazul", m_sitio.Sql($"select count(*), max(equipoAtributo) from equ_equipoAtributo where id_equipo = {id} and id_atributo = {caracteristica}"));

            var equipo = m_sitio.Enviar("GET", "api/equ/equipo/" + serial, null, m_sitio.Token()).Json["equ_equipo"];
            // Single holds because this test saved no variable readings, so the characteristic is
            // the only attribute row.
            Assert.Equal("azul", (string)equipo["equ_equipoAtributo"].Single()["equipoAtributo"]);
        }

        [Fact]
        public void Checklist_DaLosAtributosNoVariablesDelEquipo_YErrorSiNoExiste()
        {
            var (id, serial, variable, caracteristica) = f_tup_equipoConAtributos();
            m_sitio.Enviar("POST", "api/equ/guardarCaracteristica", new JArray(new JObject { { "id_equipo", id }, { "id_atributo", caracteristica }, { "equipoAtributo", "verde" } }), m_sitio.Token());
            var lista = m_sitio.Enviar("GET", "api/equ/checklist/" + id, null, m_sitio.Token()).Json;
            // The checklist leaves out the variable attribute and returns the characteristic with
            // its saved value as valorActual.
            Assert.Equal(caracteristica, (int)lista.Single()["id"]);
            Assert.Equal("verde", (string)lista.Single()["valorActual"]);
            Assert.Equal(404, (int)m_sitio.Enviar("GET", "api/equ/checklist/0", null, m_sitio.Token()).Json["respuesta"]);
        }

        [Fact]
        public void RegistrarEvento_GuardaElEventoYExigeSuTexto()
        {
            string codigo = f_str_unico("D");
            // Both events share one codigo. The second has no 'evento' text, so it is rejected
            // with 400.
            var r = m_sitio.Enviar("POST", "api/equ/evento", new JObject { { "dis_evento", new JArray(new JObject { { "codigo", codigo }, { "evento", "alarma" } }, new JObject { { "codigo", codigo } }) } }, m_sitio.Token()).Json;
            Assert.Equal(200, (int)r[0]["respuesta"]);
            Assert.Equal(400, (int)r[1]["respuesta"]);
            // Only the accepted event was stored, and its id matches the one in the reply.
            Assert.Equal(r[0]["id"].ToString() + "\talarma", m_sitio.Sql($"select id, evento from dis_evento where codigo = '{codigo}'"));
        }

        [Fact]
        public void ListarEquipos_UnUsuarioClienteSoloVeLosDeSuTercero()
        {
            string propio = f_str_unico("S"), ajeno = f_str_unico("S"), usuario = f_str_unico("u");
            // A random third-party id is used; the other equipment belongs to tercero + 1.
            int tercero = new Random().Next(100000, 999999);
            m_sitio.Enviar("POST", "api/equ/equipo", new JObject { { "equ_equipo", new JArray(new JObject { { "equipo_serial", propio }, { "id_tercero", tercero } }, new JObject { { "equipo_serial", ajeno }, { "id_tercero", tercero + 1 } }) } }, m_sitio.Token());
            // The client user is inserted directly, with the SHA2 hash of "c", profile 1 and the
            // third-party id of the first equipment.
            m_sitio.Sql($"insert into seg_usuario (usuario, clave, nombre, id_perfil, id_tercero) values ('{usuario}', SHA2('c', 256), 'Cliente', 1, {tercero})");

            var cliente = m_sitio.Enviar("GET", "api/equ/listarEquipos", null, m_sitio.Token(usuario, "c")).Json;
            // The client token lists exactly its own equipment and nothing else.
            Assert.Equal(new[] { propio }, cliente.Select(e => (string)e["equipo_serial"]).ToArray());
            var admin = m_sitio.Enviar("GET", "api/equ/listarEquipos", null, m_sitio.Token()).Json;
            // The default token also sees the other third party's equipment.
            Assert.Contains(admin, e => (string)e["equipo_serial"] == ajeno);
        }
    }
}
