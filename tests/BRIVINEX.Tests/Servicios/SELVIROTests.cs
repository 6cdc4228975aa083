/*
 * These tests cover the SELVIRO loads of causes and services. Each one creates a fresh tercero
 * whose fax holds the ramo-producto key, using values unique to that test. Causes are then matched
 * to that tercero by ramo and producto, and services by causa. The tests check the per-item
 * replies and the gen_tipoServicio, cat_catalogo and gen_configuracionServicio rows they leave.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Servicios
{
    /// <summary>api/cli/selviro: SELVIRO loads its causes (gen_tipoServicio) and services (cat_catalogo.actividad) for the
    /// tercero whose fax holds "ramo-producto", each tied to it in gen_configuracionServicio.</summary>
    [Collection("sitio")]
    public class SELVIROTests
    {
        private readonly Sitio m_sitio;
        public SELVIROTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Ten hex digits of a new Guid make every code in a test distinct from other tests and
        /// runs.
        /// </summary>
        private static string Unico() => Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// The tercero is created through its own API, and its fax "R&lt;u&gt;-P1" is the
        /// ramo-producto that the loads look up. The id is read from the first created row.
        /// </summary>
        private int Tercero(string u) => (int)m_sitio.Enviar("POST", "api/ter/tercero", new JObject { { "ter_tercero", new JArray(
            new JObject { { "tercero_nit", "N" + u }, { "tercero", "Aseguradora" }, { "fax", $"R{u}-P1" } }) } }, m_sitio.Token()).Json[0]["id"];

        [Fact]
        public void Causas_CreaElTipoDeServicioYSuConfiguracionYRechazaOtraDescripcionOTerceroDesconocido()
        {
            string u = Unico();
            int tercero = Tercero(u);
            // Four items test four outcomes: a valid cause, the same code with another
            // description, an unknown ramo, and an item without causa and descripcion.
            var r = m_sitio.Enviar("POST", "api/cli/selviro/causas", new JObject { { "causas", new JArray(
                new JObject { { "ramo", "R" + u }, { "producto", "P1" }, { "causa", "C" + u }, { "descripcion", "Daño eléctrico" } },
                new JObject { { "ramo", "R" + u }, { "producto", "P1" }, { "causa", "C" + u }, { "descripcion", "Otra" } },
                new JObject { { "ramo", "X" + u }, { "producto", "P1" }, { "causa", "C" + u }, { "descripcion", "Daño eléctrico" } },
                new JObject { { "ramo", "R" + u }, { "producto", "P1" } }) } }, m_sitio.Token());

            Assert.Equal(HttpStatusCode.OK, r.Estado);
            var causas = (JArray)r.Json["causas"];
            // The cause's own configuration is the one with id_catalogo = 0, and its id must be
            // what the first reply reports.
            int idConfiguracion = int.Parse(m_sitio.Sql($"select c.id from gen_configuracionServicio c join gen_tipoServicio t on t.id = c.id_tipoServicio where c.id_tercero = {tercero} and t.tipoServicio_codigo = 'C{u}' and t.tipoServicio = 'Daño eléctrico' and c.id_catalogo = 0"));
            // A cause's code is ramo, producto and causa joined by dashes.
            Assert.Equal(new JObject { { "respuesta", 200 }, { "codigo", $"R{u}-P1-C{u}" }, { "descripcion", "" }, { "id", idConfiguracion } }, causas[0]);
            // Once a code exists with one description, an item with another description is refused
            // rather than overwriting it.
            Assert.Equal($"El tipo servicio 'Otra' con codigo C{u} no puede ser modificado", (string)causas[1]["descripcion"]);
            Assert.Equal($"No existe el tercero con el ramo-producto: X{u}-P1", (string)causas[2]["descripcion"]);
            // Missing fields are named in the message, each followed by a semicolon.
            Assert.Contains("causa;descripcion;", (string)causas[3]["descripcion"]);
            // Only one gen_tipoServicio row exists for the code, so the refused item added
            // nothing.
            Assert.Equal("1", m_sitio.Sql($"select count(*) from gen_tipoServicio where tipoServicio_codigo = 'C{u}'"));
            // A body with no causas list is answered with respuesta 400.
            Assert.Equal(400, (int)m_sitio.Enviar("POST", "api/cli/selviro/causas", new JObject(), m_sitio.Token()).Json["respuesta"]);
        }

        [Fact]
        public void Servicios_CreaLaActividadYSuConfiguracionParaLaCausaYRechazaOtraDescripcion()
        {
            string u = Unico();
            int tercero = Tercero(u);
            var cuerpo = new JObject { { "ramo", "R" + u }, { "producto", "P1" }, { "causa", "S" + u }, { "servicios", new JArray(
                new JObject { { "claseServicio", "PL" + u }, { "servicio", "01" }, { "descripcion", "Plomería" } },
                new JObject { { "claseServicio", "PL" + u }, { "servicio", "01" }, { "descripcion", "Otra" } }) } };
            // The whole request fails while no service type carries the causa code.
            Assert.Equal($"No existe el tipo servicio con codigo: S{u}", (string)m_sitio.Enviar("POST", "api/cli/selviro/servicios", cuerpo, m_sitio.Token()).Json["descripcion"]);
            // The insert and last_insert_id run in one client session, so the output is the new
            // id.
            int tipo = int.Parse(m_sitio.Sql($"insert into gen_tipoServicio (tipoServicio, tipoServicio_codigo) values ('Causa', 'S{u}'); select last_insert_id();"));

            var servicios = (JArray)m_sitio.Enviar("POST", "api/cli/selviro/servicios", cuerpo, m_sitio.Token()).Json["servicios"];

            // The activity's code is claseServicio and servicio joined by a dash, stored with
            // catalogue subtype 5.
            string actividad = m_sitio.Sql($"select id from cat_catalogo where catalogo_codigo = 'PL{u}-01' and catalogo = 'Plomería' and id_subTipoCatalogo = 5");
            string configuracion = m_sitio.Sql($"select id from gen_configuracionServicio where id_tercero = {tercero} and id_tipoServicio = {tipo} and id_catalogo = {actividad}");
            Assert.Equal(new JObject { { "respuesta", 200 }, { "codigo", $"PL{u}-01" }, { "descripcion", "" }, { "id", int.Parse(configuracion) } }, servicios[0]);
            // As with causes, a second description for an existing activity code is refused.
            Assert.Equal($"La actividad 'Otra' con codigo PL{u}-01 no puede ser modificada", (string)servicios[1]["descripcion"]);
            // the cause sent after its services still gets its own configuration, with catalogue zero
            var causa = m_sitio.Enviar("POST", "api/cli/selviro/causas", new JObject { { "causas", new JArray(
                new JObject { { "ramo", "R" + u }, { "producto", "P1" }, { "causa", "S" + u }, { "descripcion", "Causa" } }) } }, m_sitio.Token()).Json["causas"][0];
            // Sql returns text, so the id from the JSON is compared as a string.
            Assert.Equal(m_sitio.Sql($"select id from gen_configuracionServicio where id_tercero = {tercero} and id_tipoServicio = {tipo} and id_catalogo = 0"), (string)causa["id"]);
        }
    }
}
