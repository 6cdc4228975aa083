/*
 * Tests the equipment-variables API at api/equ/variables against a seeded database. The
 * constructor inserts one model, one equipment of that model, one variable attribute linked to the
 * model, and three readings of that attribute. It keeps the five generated ids in fields for the
 * assertions. Each test calls Get with a different route suffix and checks which readings come
 * back and in what order.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Activos
{
    [Collection("sitio")]
    public class VariablesTests
    {
        private readonly Sitio m_sitio;
        private readonly string m_token;
        /// <summary>
        /// Eight uppercase hex characters taken from a new GUID. xUnit builds a fresh instance for
        /// every test, so each test seeds its own rows with unique names and codes in the shared
        /// database.
        /// </summary>
        private readonly string k = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        // an equipment of a model, a variable attribute of that model, and its readings of 10 days, 2 days and 1 hour ago
        private readonly int equipo, variable, hace10, hace2, hace1h;

        public VariablesTests(Sitio sitio)
        {
            m_sitio = sitio;
            m_token = sitio.Token(app: "web");
            // The batch chains ids through MySQL session variables. Its final select returns one
            // tab-separated row in the order equipment, attribute, reading 10 days ago, 2 days ago
            // and 1 hour ago, which the next line relies on. If an insert fails, int.Parse throws
            // and the test never runs.
            int[] ids = sitio.Sql($@"
insert into cat_catalogo (catalogo, codigoInventario, id_subTipoCatalogo) values ('Modelo {k}', 'V{k}', 2); set @m = last_insert_id();
insert into equ_equipo (equipo, equipo_serial, id_catalogo_equipo) values ('Equipo {k}', 'S{k}', @m); set @e = last_insert_id();
insert into cat_atributo (atributo, atributo_codigo, esVariable) values ('Temperatura {k}', 'T{k}', 1); set @a = last_insert_id();
insert into cat_catalogo_atributo (id_catalogo, id_atributo, orden) values (@m, @a, 1);
insert into equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo, fecha_ff) values (@e, @a, '10', now() - interval 10 day); set @v1 = last_insert_id();
insert into equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo, fecha_ff) values (@e, @a, '20', now() - interval 2 day); set @v2 = last_insert_id();
insert into equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo, fecha_ff) values (@e, @a, '30', now() - interval 1 hour); set @v3 = last_insert_id();
select @e, @a, @v1, @v2, @v3;").Split('\t').Select(int.Parse).ToArray();
            equipo = ids[0]; variable = ids[1]; hace10 = ids[2]; hace2 = ids[3]; hace1h = ids[4];
        }

        private JArray Get(string ruta)
        {
            // The suffix is appended to the base path, so an empty suffix lists every variable.
            // The web app token authenticates the request.
            var r = m_sitio.Enviar("GET", "api/equ/variables" + ruta, null, m_token);
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            // The cast assumes an array body. Error answers also arrive as a one-element array, as
            // the last test shows.
            return (JArray)r.Json;
        }

        [Fact]
        public void Variables_ListaLosAtributosQueSonVariables()
        {
            // First filters by id because the shared database also holds variables from other
            // tests.
            var fila = Get("").First(v => (int)v["id"] == variable);
            Assert.Equal("Temperatura " + k, (string)fila["atributo"]);
            Assert.Equal("T" + k, (string)fila["atributo_codigo"]);
        }

        [Fact]
        public void ConfiguracionDeEquipo_DaLasVariablesDeSuModeloConSuUltimoValor()
        {
            // Single holds because the model has exactly one variable attribute. valorActual is
            // "30", the newest of the three readings.
            var fila = Get($"/{equipo}").Single();
            Assert.Equal(variable, (int)fila["id_atributo"]);
            Assert.Equal("30", (string)fila["valorActual"]);
        }

        [Fact]
        public void VariablesDeEquipo_DaLasLecturasDeLosUltimosSieteDias()
        {
            // Without dates, only the 2-day and 1-hour readings fall inside the seven-day window,
            // returned oldest first. The 10-day reading is left out.
            var lecturas = Get($"/{equipo}/{variable}");
            Assert.Equal(new[] { hace2, hace1h }, lecturas.Select(l => (int)l["id"]));
            Assert.Equal(new[] { "20", "30" }, lecturas.Select(l => (string)l["valor"]));
        }

        [Fact]
        public void VariablesDeEquipo_EnUnRangoDeFechasOLasPosterioresAUnId()
        {
            // The window from 11 days ago to 1 day ago contains the 10-day and 2-day readings but
            // not the 1-hour one. Both bounds are digits only, so the hyphen in the route
            // separates them.
            string desde = DateTime.Now.AddDays(-11).ToString("yyyyMMddHHmmss"), hasta = DateTime.Now.AddDays(-1).ToString("yyyyMMddHHmmss");
            Assert.Equal(new[] { hace10, hace2 }, Get($"/{equipo}/{variable}/{desde}-{hasta}").Select(l => (int)l["id"]));
            // A single numeric segment returns readings whose id is greater than the given one. Of
            // the three readings, only the 1-hour one follows hace2.
            Assert.Equal(new[] { hace1h }, Get($"/{equipo}/{variable}/{hace2}").Select(l => (int)l["id"]));
            // ids that are not numbers answer the error in a one-element array
            var error = Get($"/x/{variable}/{hace2}")[0];
            Assert.Equal("enviar /idEquipo/idVariable como enteros y son obligatorios", (string)error["descripcion"]);
        }
    }
}
