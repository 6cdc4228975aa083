/*
 * Exercises the catalogue endpoints under api/cat against the shared Sitio: each call wraps items
 * under a cat_catalogo_<kind> key, sends them with a token fetched for the web app, then reads the
 * per-item answer (respuesta, id, codigo, descripcion) and checks the stored rows through Sql.
 * Every inventory code ends in the instance's m_clave, so runs against the same database never
 * reuse a code. xUnit builds a new instance for each test, so each test also gets its own m_clave
 * and token.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Inventario
{
    /// <summary>
    /// Membership in the "sitio" collection is what lets xUnit pass a Sitio to the constructor, and
    /// classes in one collection do not run in parallel.
    /// </summary>
    [Collection("sitio")]
    public class CatalogoTests
    {
        private readonly Sitio m_sitio;
        private readonly string m_token;
        /// <summary>
        /// Eight upper-case hex characters from a fresh GUID, appended to every code; for example
        /// tipo "equipo" gives "equipo" followed by those eight characters.
        /// </summary>
        private readonly string m_clave = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        public CatalogoTests(Sitio sitio) { m_sitio = sitio; m_token = sitio.Token(app: "web"); }

        /// <summary>
        /// Sends the items to api/cat/&lt;tipo&gt; under the key cat_catalogo_&lt;tipo&gt; and
        /// requires HTTP 200 even when an item fails, because each item's outcome is in the
        /// respuesta of the matching array element; callers sending one item read element [0].
        /// </summary>
        private JArray Enviar(string metodo, string tipo, params JObject[] items)
        {
            var r = m_sitio.Enviar(metodo, "api/cat/" + tipo, new JObject { { "cat_catalogo_" + tipo, new JArray(items) } }, m_token);
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            return (JArray)r.Json;
        }

        // the kind of each route and the catalogue type its view reads (cat_subtipoCatalogo of db/seed.sql)
        [Theory]
        [InlineData("repuesto", 1)]
        [InlineData("equipo", 2)]
        [InlineData("actividad", 3)]
        [InlineData("tempario", 4)]
        [InlineData("producto", 5)]
        [InlineData("otro", 6)]
        public void Post_CreaElItemDeSuTipo(string tipo, int idTipoCatalogo)
        {
            string codigo = tipo + m_clave;
            // valor is sent as 12.5 so its stored scale can be checked below.
            var r = Enviar("POST", tipo, new JObject { { "codigoInventario", codigo }, { "catalogo", "Item " + codigo }, { "valor", 12.5 } })[0];
            Assert.Equal(200, (int)r["respuesta"]);
            Assert.Equal(codigo, (string)r["codigo"]);
            // On create, descripcion echoes the inventory code, not the catalogo name.
            Assert.Equal(codigo, (string)r["descripcion"]);
            // Sql joins columns with tabs and returns decimals with four places, so 12.5 reads as
            // 12.5000. The join through cat_subtipoCatalogo checks that the row seen by this
            // kind's view has the expected catalogue type.
            Assert.Equal($"Item {codigo}\t12.5000\t{idTipoCatalogo}", m_sitio.Sql(
                $"select c.catalogo, c.valor, s.id_tipoCatalogo from view_cat_catalogo_{tipo} c join cat_subtipoCatalogo s on s.id = c.id_subTipoCatalogo where c.id = {(int)r["id"]}"));
        }

        [Theory]
        [InlineData("repuesto")]
        [InlineData("equipo")]
        [InlineData("actividad")]
        [InlineData("tempario")]
        [InlineData("producto")]
        [InlineData("otro")]
        public void Put_ActualizaElItemPorSuCodigoInventario(string tipo)
        {
            string codigo = "U" + tipo + m_clave;
            int id = (int)Enviar("POST", tipo, new JObject { { "codigoInventario", codigo }, { "catalogo", "Antes" } })[0]["id"];
            // The PUT carries no id: the item is found by codigoInventario, and this time
            // descripcion reports catalogo_codigo.
            var r = Enviar("PUT", tipo, new JObject { { "codigoInventario", codigo }, { "catalogo", "Despues" }, { "catalogo_codigo", "CC" + m_clave } })[0];
            Assert.Equal(200, (int)r["respuesta"]);
            // The same id as the POST shows the row was updated in place, not inserted again.
            Assert.Equal(id, (int)r["id"]);
            Assert.Equal("CC" + m_clave, (string)r["descripcion"]);
            Assert.Equal("Despues", m_sitio.Sql($"select catalogo from cat_catalogo where id = {id}"));
        }

        [Fact]
        public void CodigoInventario_EsRequeridoYDecideEntreCrearYActualizar()
        {
            // a create without codigoInventario answers its error, item by item, and writes nothing
            foreach (string tipo in new[] { "repuesto", "equipo", "actividad", "tempario", "producto", "otro" })
            {
                var falta = Enviar("POST", tipo, new JObject { { "catalogo", "Sin codigo " + m_clave } })[0];
                Assert.Equal(400, (int)falta["respuesta"]);
                Assert.Equal("Es requerido el campo codigoInventario", (string)falta["descripcion"]);
                // A refused item answers id 0.
                Assert.Equal(0, (int)falta["id"]);
            }
            // Counting by the shared name confirms that none of the six refused creates wrote a
            // row.
            Assert.Equal("0", m_sitio.Sql($"select count(*) from cat_catalogo where catalogo = 'Sin codigo {m_clave}'"));

            // POST of an existing code updates it; PUT of an unknown one answers that it does not exist
            string codigo = "R" + m_clave;
            int id = (int)Enviar("POST", "repuesto", new JObject { { "codigoInventario", codigo }, { "catalogo", "Uno" } })[0]["id"];
            // A second POST with the same code returns the first id instead of failing.
            var otra = Enviar("POST", "repuesto", new JObject { { "codigoInventario", codigo }, { "catalogo", "Dos" } })[0];
            Assert.Equal(id, (int)otra["id"]);
            // One row with the code and the newer name "Dos" prove that the POST updated the row
            // and did not insert a duplicate.
            Assert.Equal("1\tDos", m_sitio.Sql($"select count(*), max(catalogo) from cat_catalogo where codigoInventario = '{codigo}'"));
            var noExiste = Enviar("PUT", "otro", new JObject { { "codigoInventario", "NO" + m_clave } })[0];
            Assert.Equal(404, (int)noExiste["respuesta"]);
            // a repuesto's code is not an equipo: the PUT of the other kind does not touch it
            Assert.Equal(404, (int)Enviar("PUT", "equipo", new JObject { { "codigoInventario", codigo }, { "catalogo", "Tres" } })[0]["respuesta"]);
            Assert.Equal("Dos", m_sitio.Sql($"select catalogo from cat_catalogo where id = {id}"));
        }

        [Fact]
        public void PutInventario_PoneLaExistenciaDelItemEnLaBodega()
        {
            // A repuesto created with only its code is enough for attaching stock.
            int id = (int)Enviar("POST", "repuesto", new JObject { { "codigoInventario", "B" + m_clave } })[0]["id"];
            // This body uses the key cat_catalogo_bodega, so it is sent without the Enviar helper,
            // which always builds a cat_catalogo_<tipo> key.
            var inventario = new JObject { { "cat_catalogo_bodega", new JArray(
                new JObject { { "id_catalogo", id }, { "id_bodega", 3 }, { "catalogo_bodega", "En B3" }, { "existencia", 7 } }) } };
            var r = (JArray)m_sitio.Enviar("PUT", "api/cat/inventario", inventario, m_token).Json;
            Assert.Equal(200, (int)r[0]["respuesta"]);
            // codigo joins item and warehouse with a bar; item 41 in warehouse 3 would give
            // "41|3".
            Assert.Equal(id + "|3", (string)r[0]["codigo"]);
            int fila = (int)r[0]["id"];
            // existencia also comes back with four places, so 7 reads as 7.0000.
            Assert.Equal("En B3\t7.0000", m_sitio.Sql($"select catalogo_bodega, existencia from cat_catalogo_bodega where id = {fila}"));

            // the same item and warehouse again: the row is updated, not doubled; an unknown item is refused
            inventario["cat_catalogo_bodega"][0]["existencia"] = 9;
            Assert.Equal(fila, (int)m_sitio.Enviar("PUT", "api/cat/inventario", inventario, m_token).Json[0]["id"]);
            // One row for the item, now holding 9.0000, shows that an item and warehouse pair
            // keeps a single row.
            Assert.Equal("1\t9.0000", m_sitio.Sql($"select count(*), max(existencia) from cat_catalogo_bodega where id_catalogo = {id}"));
            var desconocido = m_sitio.Enviar("PUT", "api/cat/inventario", new JObject { { "cat_catalogo_bodega", new JArray(
                new JObject { { "id_catalogo", 0 }, { "id_bodega", 3 } }) } }, m_token).Json[0];
            // id_catalogo 0 matches no item, so the row is refused with 404.
            Assert.Equal(404, (int)desconocido["respuesta"]);
        }
    }
}
