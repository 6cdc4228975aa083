/*
 * Tests for the start-of-day checklist endpoints (listing attributes with options, saving answers,
 * enforcing mandatory attributes), for listing every checklist, and for the expense catalog.
 * AtributoDeInicio adds a fresh attribute to a start list that every test in this class shares and
 * that is created only when none is active. That shared list is why the test that adds a mandatory
 * attribute deactivates its template row afterwards.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Servicio
{
    /// <summary>
    /// Runs one class at a time with the other "sitio" tests, which share the same database.
    /// </summary>
    [Collection("sitio")]
    public class ServicioTests
    {
        private readonly Sitio m_sitio;
        public ServicioTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>Adds an attribute with two options to the start checklist (made once); returns the attribute's and the first option's ids.</summary>
        private string[] AtributoDeInicio(bool obligatorio)
        {
            // Ten hex characters make the attribute name unique per call.
            string clave = Guid.NewGuid().ToString("N").Substring(0, 10);
            // The start list is inserted only if no active esInicio list exists. The template row
            // goes to the active start list with the lowest id. The option 'Bien' is created
            // before 'Mal', and the batch returns the attribute id and the 'Bien' option id,
            // comma-joined.
            return m_sitio.Sql($@"insert into cat_pruebaCheckList (pruebaCheckList, esInicio) select 'Inicio de jornada', 1 from dual where not exists (select 1 from cat_pruebaCheckList where esInicio = 1 and active = 1);
                insert into cat_atributo (atributo, id_tipoAtributo, esObligatorio) values ('Luces {clave}', 3, {(obligatorio ? 1 : 0)}); set @a = last_insert_id();
                insert into equ_opcionAtributo (id_atributo, opcionAtributo) values (@a, 'Bien'); set @o = last_insert_id();
                insert into equ_opcionAtributo (id_atributo, opcionAtributo) values (@a, 'Mal');
                insert into mob_plantillaListaChequeo (id_pruebaCheckList, id_atributo, orden) select min(id), @a, 1 from cat_pruebaCheckList where esInicio = 1 and active = 1;
                select concat_ws(',', @a, @o);").Split(',');
        }

        [Fact]
        public void ChecklistInicioObtener_DevuelveLosAtributosConSusOpciones()
        {
            string[] ids = AtributoDeInicio(false);
            JArray r = (JArray)m_sitio.Enviar("GET", "api/servicio/checklist/inicio/obtener", null, m_sitio.Token()).Json;
            // Single also proves the attribute is listed only once.
            JToken item = r.Single(i => (string)i["id"] == ids[0]);
            Assert.StartsWith("Luces", (string)item["atributo"]);
            // The options are expected in creation order.
            Assert.Equal(new[] { "Bien", "Mal" }, item["opciones"].Select(o => (string)o["opcionAtributo"]));
        }

        [Fact]
        public void ChecklistInicioGuardar_GuardaLasRespuestas()
        {
            string[] ids = AtributoDeInicio(false);
            // seleccionados holds the id of the 'Bien' option.
            var r = m_sitio.Enviar("POST", "api/servicio/checklist/inicio/guardar", JObject.Parse($@"{{""checkList"":[{{""id"":{ids[0]},""texto"":""revisadas"",""seleccionados"":[{ids[1]}]}}]}}"), m_sitio.Token());
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.Equal("Guardado exitoso", (string)r.Json["descripcion"]);
            // The answer text, the chosen option and creator user 1 land in one equ_equipoAtributo
            // row.
            Assert.Equal($"revisadas\t{ids[1]}\t1", m_sitio.Sql($"select equipoAtributo, id_opcionAtributo, id_usuario_creo from equ_equipoAtributo where id_atributo = {ids[0]}"));
        }

        [Fact]
        public void ChecklistInicioGuardar_ExigeLosObligatoriosYAtributosDeLaLista()
        {
            string[] ids = AtributoDeInicio(true);
            // An empty answer list is refused with 401 while a mandatory attribute is on the start
            // list, and the message names its id.
            var r = m_sitio.Enviar("POST", "api/servicio/checklist/inicio/guardar", JObject.Parse(@"{""checkList"":[]}"), m_sitio.Token());
            Assert.Equal(401, (int)r.Json["respuesta"]);
            Assert.Contains("con id = " + ids[0], (string)r.Json["descripcion"]);
            // An id that is not on the start list is refused, even when the mandatory attribute is
            // answered.
            r = m_sitio.Enviar("POST", "api/servicio/checklist/inicio/guardar", JObject.Parse($@"{{""checkList"":[{{""id"":{ids[0]},""texto"":""x""}},{{""id"":987654321,""texto"":""x""}}]}}"), m_sitio.Token());
            Assert.Contains("El atributo 987654321 no pertenece", (string)r.Json["descripcion"]);
            // Besides confirming that nothing was saved, this batch deactivates the template row.
            // Otherwise the mandatory attribute would stay on the shared start list, and later
            // saves that leave it out would be refused like the empty one above.
            Assert.Equal("0", m_sitio.Sql($"select count(*) from equ_equipoAtributo where id_atributo = {ids[0]}; update mob_plantillaListaChequeo set active = 0 where id_atributo = {ids[0]};"));
        }

        [Fact]
        public void ChecklistObtenerTodos_DevuelveCadaListaConSusAtributos()
        {
            string clave = Guid.NewGuid().ToString("N").Substring(0, 10);
            // A standalone list with its own code and one mandatory attribute, not linked to any
            // subtype.
            string[] ids = m_sitio.Sql($@"insert into cat_pruebaCheckList (pruebaCheckList, pruebaCheckList_codigo) values ('Servicio {clave}', '{clave}'); set @l = last_insert_id();
                insert into cat_atributo (atributo, esObligatorio) values ('Presion {clave}', 1); set @a = last_insert_id();
                insert into mob_plantillaListaChequeo (id_pruebaCheckList, id_atributo, orden) values (@l, @a, 1);
                select concat_ws(',', @l, @a);").Split(',');
            JArray r = (JArray)m_sitio.Enviar("GET", "api/servicio/checklist/obtenerTodos", null, m_sitio.Token()).Json;
            JToken lista = r.Single(l => (string)l["id"] == ids[0]);
            Assert.Equal(clave, (string)lista["pruebaCheckList_codigo"]);
            // The list carries exactly one attribute, the one just added.
            Assert.Equal(ids[1], (string)lista["atributos"].Single()["id"]);
        }

        [Fact]
        public void CatalogoGasto_DevuelveLosItemsDeGasto()
        {
            string clave = Guid.NewGuid().ToString("N").Substring(0, 10);
            // The test expects the row with id_subTipoCatalogo 6 to be listed as an expense item
            // and the row with 1 to be left out.
            string id = m_sitio.Sql($"insert into cat_catalogo (catalogo, codigoInventario, id_subTipoCatalogo) values ('Peaje {clave}', '{clave}', 6); select last_insert_id();");
            m_sitio.Sql($"insert into cat_catalogo (catalogo, codigoInventario, id_subTipoCatalogo) values ('Filtro {clave}', 'no-{clave}', 1);");
            JArray gastos = (JArray)m_sitio.Enviar("GET", "api/gas/catalogo", null, m_sitio.Token()).Json["cat_catalogo_gasto"];
            // The codigoInventario value is unique per run, which picks out this row among
            // existing items.
            JToken gasto = gastos.Single(g => (string)g["codigoInventario"] == clave);
            Assert.Equal("Peaje " + clave, (string)gasto["gasto"]);
            Assert.Equal(id, (string)gasto["id"]);
            Assert.DoesNotContain(gastos, g => (string)g["codigoInventario"] == "no-" + clave);
        }
    }
}
