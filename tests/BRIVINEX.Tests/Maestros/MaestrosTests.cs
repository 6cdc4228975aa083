/*
 * Covers the master-data routes for families, branches, generic search, the indented tree,
 * attributes, third parties and price lists. Most tests seed rows straight into the database with
 * Sql, using a ten-character GUID fragment from Unico in names and codes so that filters only
 * match this test's rows. They then call the route and compare its JSON with what was inserted.
 * Batch routes go through Lote, which returns one answer per item in sending order, so a valid
 * item and an invalid one can be checked in one call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Maestros
{
    [Collection("sitio")]
    public class MaestrosTests
    {
        private readonly Sitio m_sitio;
        public MaestrosTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// Ten lower-case hex characters, short enough to fit inside codes and names yet distinct
        /// on each call.
        /// </summary>
        private static string Unico() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Wraps the items under their table name, always authenticates with the default Token(),
        /// and requires HTTP 200; failures of single items show only in that element's respuesta or
        /// descripcion.
        /// </summary>
        private JArray Lote(string metodo, string ruta, string tabla, params JObject[] items)
        {
            var r = m_sitio.Enviar(metodo, ruta, new JObject { { tabla, new JArray(items) } }, m_sitio.Token());
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            return (JArray)r.Json;
        }

        /// <summary>
        /// Appends select last_insert_id() so one Sql round trip returns the new row's id;
        /// int.Parse needs the preceding statement to produce no output of its own.
        /// </summary>
        private int Id(string sql) => int.Parse(m_sitio.Sql(sql + "; select last_insert_id();"));

        [Fact]
        public void Familias_ListaLasRaicesConSuImagenPrincipalEnBase64()
        {
            string u = Unico();
            // id_familia 0 makes this family a root, and the child points at it so the listing can
            // be shown to skip it.
            int raiz = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('Fam {u}', '{u}', 0)");
            int hija = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('Hija {u}', '{u}h', {raiz})");
            // The gen_archivo row marks f.png as the root's principal file, and the bytes are
            // written under archivos/gen_familia/<id>/principal in the source tree so the route
            // can return them.
            m_sitio.Sql($"insert into gen_archivo (archivo, tabla, idObjeto, esPrincipal) values ('f.png', 'gen_familia', {raiz}, 1)");
            string carpeta = Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "archivos", "gen_familia", raiz.ToString());
            Directory.CreateDirectory(Path.Combine(carpeta, "principal"));
            File.WriteAllBytes(Path.Combine(carpeta, "principal", "f.png"), new byte[] { 1, 2, 3 });
            // The finally block removes the folder even when an assertion fails, so no image is
            // left behind for later runs.
            try
            {
                var familias = (JArray)m_sitio.Enviar("GET", "api/maestros/familias", null, m_sitio.Token()).Json;
                var fila = familias.Single(f => (int)f["id"] == raiz);
                Assert.Equal("Fam " + u, (string)fila["familia"]);
                // The three bytes 1, 2, 3 encode to "AQID".
                Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)fila["imagen"]);
                // The child family must not appear, because only roots are listed.
                Assert.DoesNotContain(familias, f => (int)f["id"] == hija);
            }
            finally { Directory.Delete(carpeta, true); }
        }

        [Fact]
        public void Sucursales_ListaCadaSucursalConElNombreCortoDeSuTercero()
        {
            string u = Unico();
            int tercero = Id($"insert into ter_tercero (tercero, tercero_nit, tercero_nombreCorto) values ('T {u}', '{u}', 'NC{u}')");
            int suc = Id($"insert into ter_sucursal (sucursal, sucursal_codigo, id_tercero, direccion) values ('Norte', '{u}', {tercero}, 'Cra 7')");
            var r = m_sitio.Enviar("GET", "api/maestros/sucursales", null, m_sitio.Token());
            // This route returns its JSON as a string value, so the text is parsed a second time,
            // unlike the other listings.
            var fila = JArray.Parse((string)r.Json).Single(s => (int)s["id"] == suc);
            // The branch name is followed by its third party's short name in brackets, for example
            // "Norte[NC" plus the unique suffix and "]".
            Assert.Equal($"Norte[NC{u}]", (string)fila["sucursal"]);
            Assert.Equal(u, (string)fila["sucursal_codigo"]);
            Assert.Equal("Cra 7", (string)fila["direccion"]);
        }

        [Fact]
        public void Buscar_ListaIdYNombreDeLaTablaConElFiltro()
        {
            string u = Unico();
            int suc = Id($"insert into ter_sucursal (sucursal, sucursal_codigo) values ('Suc {u}', '{u}')");
            // The filter travels in the URL path as a SQL condition on the table's columns.
            var r = m_sitio.Enviar("GET", $"api/buscar/sucursal/sucursal_codigo='{u}'", null, m_sitio.Token());
            // The whole serialized array is compared, so any extra row or any field besides id and
            // the name column makes this fail.
            Assert.Equal(new JArray(new JObject { { "id", suc }, { "sucursal", "Suc " + u } }).ToString(), r.Json.ToString());
        }

        [Fact]
        public void Buscar_UnUsuarioClienteSoloVeLasSucursalesDeSuTercero()
        {
            string u = Unico();
            int propio = Id($"insert into ter_tercero (tercero, tercero_nit) values ('Propio', 'p{u}')");
            int propia = Id($"insert into ter_sucursal (sucursal, sucursal_codigo, id_tercero) values ('Propia', '{u}', {propio})");
            // The id 1000 past the caller's own third party ties "Ajena" to a different third
            // party, and both branches share the same code so one filter finds both.
            Id($"insert into ter_sucursal (sucursal, sucursal_codigo, id_tercero) values ('Ajena', '{u}', {propio + 1000})");
            // The client user has profile 1 and is tied to propio; its password is stored as a
            // SHA2-256 hash, and Token is called below with the plain "c".
            m_sitio.Sql($"insert into seg_usuario (usuario, clave, id_perfil, id_tercero) values ('cli{u}', SHA2('c', 256), 1, {propio})");
            var cliente = (JArray)m_sitio.Enviar("GET", $"api/buscar/sucursal/sucursal_codigo='{u}'", null, m_sitio.Token("cli" + u, "c")).Json;
            // Through the client's token, only the branch of its own third party comes back.
            Assert.Equal(new[] { propia }, cliente.Select(s => (int)s["id"]));
            // With the default token and the full table name, the same filter returns both
            // branches.
            var admin = (JArray)m_sitio.Enviar("GET", $"api/buscar/ter_sucursal/sucursal_codigo='{u}'", null, m_sitio.Token()).Json;
            Assert.Equal(2, admin.Count);
        }

        [Fact]
        public void Identado_ListaElArbolConCadaNivelIndentado_YPideUnSoloCaracter()
        {
            string u = Unico();
            // A and B are roots, C hangs from A and D from C, so a depth-first walk gives A, C, D,
            // B.
            int a = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('A{u}', '{u}1', 0)");
            int b = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('B{u}', '{u}2', 0)");
            int c = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('C{u}', '{u}3', {a})");
            int d = Id($"insert into gen_familia (familia, familia_codigo, id_familia) values ('D{u}', '{u}4', {c})");
            var cuerpo = new JObject { { "tabla", "familia" }, { "filtro", $"familia_codigo like '{u}%'" }, { "identador", "." } };
            var r = (JArray)m_sitio.Enviar("POST", "api/buscar/identado", cuerpo, m_sitio.Token()).Json;
            Assert.Equal(new[] { a, c, d, b }, r.Select(f => (int)f["id"]));
            // Each level adds one identador before the name: C at depth one gets ".", and D at
            // depth two gets "..".
            Assert.Equal(new[] { "A" + u, ".C" + u, "..D" + u, "B" + u }, r.Select(f => (string)f["familia"]));

            cuerpo["identador"] = "--";
            // A two-character identador is refused, and the error comes as element [0] of an
            // array.
            var error = m_sitio.Enviar("POST", "api/buscar/identado", cuerpo, m_sitio.Token()).Json[0];
            Assert.Equal("El identador debe ser de un solo caracter", (string)error["descripcion"]);
        }

        [Fact]
        public void Atributo_CreaYLuegoActualizaPorSuCodigo()
        {
            string u = Unico();
            // The second item has no atributo_codigo and gets its own error at index 1, while the
            // first item is still saved.
            var r = Lote("POST", "api/cat/atributo", "cat_atributo", new JObject { { "atributo_codigo", u }, { "atributo", "Duracion" }, { "tipo", 9 } }, new JObject { { "atributo", "sin codigo" } });
            int id = (int)r[0]["id"];
            Assert.Equal("Duracion", (string)r[0]["descripcion"]);
            Assert.Equal("El campo atributo_codigo es obligatorio", (string)r[1]["descripcion"]);
            // A repeated code updates the existing row; tipo is omitted here, and the row keeps 9
            // from the first call.
            r = Lote("POST", "api/cat/atributo", "cat_atributo", new JObject { { "atributo_codigo", u }, { "atributo", "Duración" } });
            Assert.Equal(id, (int)r[0]["id"]);
            // The accented "Duración" must be stored unchanged.
            Assert.Equal($"{id}\tDuración\t9", m_sitio.Sql($"select id, atributo, tipo from cat_atributo where atributo_codigo = '{u}'"));
        }

        [Fact]
        public void AtributoPorConvencion_ContestaLoQueSuCodigoDevuelve()
        {
            string t = m_sitio.Token();
            // The bare api/atributo routes answer fixed values: a two-string array, a single
            // string, and 204 No Content for PUT and DELETE.
            Assert.Equal("[\"value1\",\"value2\"]", m_sitio.Enviar("GET", "api/atributo", null, t).Texto);
            Assert.Equal("\"value\"", m_sitio.Enviar("GET", "api/atributo/7", null, t).Texto);
            // The body is a JSON string literal, hence the escaped quotes.
            Assert.Equal(HttpStatusCode.NoContent, m_sitio.Enviar("PUT", "api/atributo/7", "\"x\"", t).Estado);
            Assert.Equal(HttpStatusCode.NoContent, m_sitio.Enviar("DELETE", "api/atributo/7", null, t).Estado);
        }

        [Fact]
        public void AgregarTerceros_CreaOActualizaPorNit()
        {
            string u = Unico();
            // An empty id_zona and the column "ajeno", which is not in the table, do not make the
            // first item fail; the second item lacks tercero_nit.
            var r = Lote("POST", "api/ter/tercero", "ter_tercero", new JObject { { "tercero_nit", u }, { "tercero", "Acme" }, { "escliente", 1 }, { "id_zona", "" }, { "ajeno", "x" } },
                new JObject { { "tercero", "sin nit" } });
            int id = (int)r[0]["id"];
            Assert.Equal(u, (string)r[0]["codigo"]);
            Assert.Equal("Acme", (string)r[0]["descripcion"]);
            Assert.Equal("El campo tercero_nit es obligatorio", (string)r[1]["descripcion"]);
            // A second POST with the same nit updates the third party by that nit instead of
            // creating one.
            r = Lote("POST", "api/ter/tercero", "ter_tercero", new JObject { { "tercero_nit", u }, { "tercero", "Acme SAS" } });
            Assert.Equal(id, (int)r[0]["id"]);
            // count(*) over () counts every row with the nit, so the final 1 rules out a
            // duplicate, and escliente keeps the 1 from the first call.
            Assert.Equal($"Acme SAS\t1\t1", m_sitio.Sql($"select tercero, escliente, count(*) over () from ter_tercero where tercero_nit = '{u}'"));
        }

        [Fact]
        public void ActualizarTerceros_SoloActualizaLosQueExisten()
        {
            string u = Unico();
            int id = Id($"insert into ter_tercero (tercero, tercero_nit) values ('Beta', '{u}')");
            // PUT only updates: the known nit gets its telefono changed, and the unknown one is
            // answered with 404.
            var r = Lote("PUT", "api/ter/tercero", "ter_tercero", new JObject { { "tercero_nit", u }, { "telefono", "555" } }, new JObject { { "tercero_nit", "no" + u } });
            Assert.Equal(id, (int)r[0]["id"]);
            // descripcion reports the stored name, which this PUT did not change.
            Assert.Equal("Beta", (string)r[0]["descripcion"]);
            Assert.Equal(404, (int)r[1]["respuesta"]);
            Assert.Equal("555", m_sitio.Sql($"select telefono from ter_tercero where id = {id}"));
            // The refused PUT item created no row.
            Assert.Equal("0", m_sitio.Sql($"select count(*) from ter_tercero where tercero_nit = 'no{u}'"));
        }

        [Fact]
        public void AgregarListaPrecio_CreaYRechazaUnCodigoRepetido()
        {
            string u = Unico();
            // The second item repeats the first one's code in the same batch and is refused, so
            // the duplicate check sees rows written earlier in the batch; the third item has no
            // code.
            var r = Lote("POST", "api/ter/lista", "cat_listaPrecio", new JObject { { "listaPrecio_codigo", u }, { "listaPrecio", "Lista" } },
                new JObject { { "listaPrecio_codigo", u }, { "listaPrecio", "Otra" } }, new JObject { { "listaPrecio", "sin codigo" } });
            Assert.Equal("Lista", (string)r[0]["descripcion"]);
            // Only the first list holds the code, still named "Lista".
            Assert.Equal($"{r[0]["id"]}\tLista", m_sitio.Sql($"select id, listaPrecio from cat_listaPrecio where listaPrecio_codigo = '{u}'"));
            Assert.Equal("La lista de precio " + u + " ya existe", (string)r[1]["descripcion"]);
            Assert.Equal("El campo listaPrecio_codigo es obligatorio", (string)r[2]["descripcion"]);
        }

        [Fact]
        public void ActualizarListaPrecio_CambiaLaListaDeEseCodigo()
        {
            string u = Unico();
            int id = Id($"insert into cat_listaPrecio (listaPrecio, listaPrecio_codigo) values ('Vieja', '{u}')");
            // active sent as false is stored as 0.
            var r = Lote("PUT", "api/ter/lista", "cat_listaPrecio", new JObject { { "listaPrecio_codigo", u }, { "listaPrecio", "Nueva" }, { "active", false } });
            Assert.Equal(id, (int)r[0]["id"]);
            Assert.Equal("Nueva", (string)r[0]["descripcion"]);
            Assert.Equal("Nueva\t0", m_sitio.Sql($"select listaPrecio, active from cat_listaPrecio where id = {id}"));
        }

        [Fact]
        public void AgregarSucursal_CreaOActualizaPorCodigo()
        {
            string u = Unico();
            // The branch is created with third party 4; the item without a code is refused.
            var r = Lote("POST", "api/ter/sucursal", "ter_sucursal", new JObject { { "sucursal_codigo", u }, { "sucursal", "Centro" }, { "id_tercero", 4 } }, new JObject { { "sucursal", "x" } });
            int id = (int)r[0]["id"];
            Assert.Equal("El campo sucursal_codigo es obligatorio", (string)r[1]["descripcion"]);
            r = Lote("POST", "api/ter/sucursal", "ter_sucursal", new JObject { { "sucursal_codigo", u }, { "sucursal", "Centro 2" } });
            Assert.Equal(id, (int)r[0]["id"]);
            Assert.Equal("Centro 2", (string)r[0]["descripcion"]);
            // The second POST omitted id_tercero, and the row still holds 4.
            Assert.Equal($"{id}\tCentro 2\t4", m_sitio.Sql($"select id, sucursal, id_tercero from ter_sucursal where sucursal_codigo = '{u}'"));
        }

        [Fact]
        public void ActualizarSucursal_CambiaLaSucursalDeEseCodigo()
        {
            string u = Unico();
            int id = Id($"insert into ter_sucursal (sucursal, sucursal_codigo, direccion) values ('Sur', '{u}', 'Cl 1')");
            // Only direccion changes, so descripcion keeps "Sur"; the item without a code is
            // refused even on PUT.
            var r = Lote("PUT", "api/ter/sucursal", "ter_sucursal", new JObject { { "sucursal_codigo", u }, { "direccion", "Cl 2" } }, new JObject { { "direccion", "x" } });
            Assert.Equal(id, (int)r[0]["id"]);
            Assert.Equal("Sur", (string)r[0]["descripcion"]);
            Assert.Equal("El campo sucursal_codigo es obligatorio", (string)r[1]["descripcion"]);
            Assert.Equal("Cl 2", m_sitio.Sql($"select direccion from ter_sucursal where id = {id}"));
        }
    }
}
