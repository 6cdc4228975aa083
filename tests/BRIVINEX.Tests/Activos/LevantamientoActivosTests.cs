/*
 * Checks the assets survey API end to end against a shared database through the Sitio fixture.
 * Each test seeds its own branch, checklist, attributes, options, states and model, with names
 * made unique by k. It then posts surveys to api/activos/actInv or images to api/activos/actArcInv
 * and reads the results back in two ways: with raw SQL, and through GET api/activos/{id}. Sql
 * results are read as tab-separated columns and newline-separated rows. Levantar must run before
 * Principal or Componente, because those expect exactly one matching equipment row.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Activos
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so the shared
    /// database sees one test at a time.
    /// </summary>
    [Collection("sitio")]
    public class LevantamientoActivosTests
    {
        private readonly Sitio m_sitio;
        private readonly string m_token;
        /// <summary>
        /// Eight uppercase hex characters from a new GUID. They suffix every seeded name and code,
        /// so rows from earlier tests or runs don't collide with this test's rows.
        /// </summary>
        private readonly string k = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        // the branch, its checklist, the attributes (nota, tipo (list), telefono (dfl-), foto (image), presion (component)),
        // the component section, the list's options, the states (active, not), the model and its family
        private readonly int suc, lista, nota, tipo, telefono, foto, presion, seccionCpt, split, central, activo, baja, modelo, familia;

        /// <summary>
        /// Runs once per test, because xUnit builds a new class instance for each test, and seeds
        /// fresh rows named with k. The final select returns one tab-separated row, which is split
        /// and parsed into the ids below. Each @ variable captures last_insert_id() right after its
        /// insert, so later inserts can point at earlier rows.
        /// </summary>
        public LevantamientoActivosTests(Sitio sitio)
        {
            m_sitio = sitio;
            // the jobs take uid from the user's row (its first 17 characters)
            sitio.Sql("insert ignore into seg_usuario (usuario, clave, nombre, id_perfil, uid, eid) values ('activos', sha2('x', 256), 'Activos', 1, 'UID-0123456789ABCDEF', '01');");
            // Uses "insert ignore" on the row above, so the user is created once and later
            // constructions leave it as is.
            m_token = sitio.Token("activos", "x", "web", "1");
            int[] ids = sitio.Sql($@"
insert into ter_tercero (tercero, tercero_codigo) values ('Cliente {k}', 'T{k}'); set @t = last_insert_id();
insert into ter_sucursal (sucursal, id_tercero, telefono) values ('Sucursal {k}', @t, '111'); set @s = last_insert_id();
insert into gen_familia (familia) values ('Compresores {k}'); set @f = last_insert_id();
insert into cat_seccionAtributo (seccionAtributo, seccionAtributo_codigo) values ('Datos {k}', 'suc'); set @ss = last_insert_id();
insert into cat_seccionAtributo (seccionAtributo, seccionAtributo_codigo) values ('Equipo {k}', 'equ'); set @se = last_insert_id();
insert into cat_seccionAtributo (seccionAtributo, seccionAtributo_codigo, id_familia) values ('Compresores {k}', 'cpt-1', @f); set @sc = last_insert_id();
insert into cat_atributo (atributo, id_tipoAtributo, id_seccionAtributo) values ('Nota', 1, @ss); set @a1 = last_insert_id();
insert into cat_atributo (atributo, id_tipoAtributo, id_seccionAtributo, esObligatorio) values ('Tipo', 4, @se, 1); set @a2 = last_insert_id();
insert into cat_atributo (atributo, atributo_codigo, id_tipoAtributo, id_seccionAtributo) values ('Telefono', 'dfl-telefono', 1, @ss); set @a3 = last_insert_id();
insert into cat_atributo (atributo, id_tipoAtributo, id_seccionAtributo) values ('Foto', 7, @se); set @a4 = last_insert_id();
insert into cat_atributo (atributo, id_tipoAtributo, id_seccionAtributo, esVariable) values ('Presion', 1, @sc, 1); set @a5 = last_insert_id();
insert into equ_opcionAtributo (id_atributo, opcionAtributo) values (@a2, 'Split'); set @o1 = last_insert_id();
insert into equ_opcionAtributo (id_atributo, opcionAtributo) values (@a2, 'Central'); set @o2 = last_insert_id();
insert into cat_pruebaCheckList (pruebaCheckList, pruebaCheckList_codigo) values ('Lista {k}', 'PLA-T{k}'); set @l = last_insert_id();
insert into cat_pruebaCheckList_atributo (id_pruebaCheckList, id_atributo, pruebaCheckList_atributo, orden) values (@l, @a1, 'def', 1), (@l, @a2, '', 2), (@l, @a3, '', 3), (@l, @a4, '', 4), (@l, @a5, '', 5);
insert into equ_estadoEquipo (estadoEquipo, estadoEquipo_codigo, activo) values ('Activo {k}', 'A{k}', 1); set @e1 = last_insert_id();
insert into equ_estadoEquipo (estadoEquipo, estadoEquipo_codigo, activo) values ('Baja {k}', 'B{k}', 0); set @e2 = last_insert_id();
insert into cat_catalogo (catalogo, codigoInventario, id_subTipoCatalogo, id_familia) values ('Modelo {k}', 'M{k}', 2, @f); set @m = last_insert_id();
select @s, @l, @a1, @a2, @a3, @a4, @a5, @sc, @o1, @o2, @e1, @e2, @m, @f;").Split('\t').Select(int.Parse).ToArray();
            // The indexes follow the order of the final select list. Adding a column there shifts
            // every later assignment.
            suc = ids[0]; lista = ids[1]; nota = ids[2]; tipo = ids[3]; telefono = ids[4]; foto = ids[5]; presion = ids[6];
            seccionCpt = ids[7]; split = ids[8]; central = ids[9]; activo = ids[10]; baja = ids[11]; modelo = ids[12]; familia = ids[13];
        }

        /// <summary>
        /// Writes the branch id into the given report and wraps it as reporteInventario. Every
        /// actInv call made through here therefore targets this test's branch.
        /// </summary>
        private Respuesta Inventario(JObject reporte)
        {
            reporte["sucursal"] = suc;
            return m_sitio.Enviar("POST", "api/activos/actInv", new JObject { { "reporteInventario", reporte } }, m_token);
        }

        /// <summary>The survey of the branch: its values, its main equipment's, and one component with model and state.</summary>
        private string Levantar()
        {
            // The last three entries share numeroComponente 1 and id_seccion seccionCpt. The first
            // test shows they become one component: presion's value, the model picked under the
            // family's id (type 10), and the state picked with id_atributo 0 (type 11).
            var r = Inventario(new JObject { { "checklist_crear", JArray.FromObject(new object[] {
                new { id_atributo = nota, tipo = 1, texto = "hola" },
                new { id_atributo = tipo, tipo = 4, seleccionados = new[] { split }, texto = "comentario" },
                new { id_atributo = telefono, tipo = 1, texto = "555-" + k },
                new { id_atributo = foto, tipo = 7, texto = "" },
                new { id_atributo = presion, tipo = 1, numeroComponente = 1, id_seccion = seccionCpt, texto = "30" },
                new { id_atributo = familia, tipo = 10, numeroComponente = 1, id_seccion = seccionCpt, seleccionados = new[] { modelo } },
                new { id_atributo = 0, tipo = 11, numeroComponente = 1, id_seccion = seccionCpt, seleccionados = new[] { activo } } }) } });
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            // The body is a bare JSON string. Success reads "ok|", and errors come back as message
            // text in the same place.
            return (string)r.Json;
        }

        /// <summary>
        /// The main equipment is the branch's row with id_equipo 0. Its components point at it
        /// through id_equipo. int.Parse throws if there is no row, or if several rows come back
        /// joined by newlines.
        /// </summary>
        private int Principal() => int.Parse(m_sitio.Sql($"select id from equ_equipo where id_sucursal = {suc} and id_equipo = 0"));
        private int Componente() => int.Parse(m_sitio.Sql($"select id from equ_equipo where id_sucursal = {suc} and id_equipo > 0"));

        [Fact]
        public void ActInv_CreaElEquipoDeLaSucursalSuComponenteYSusValores()
        {
            Assert.Equal("ok|", Levantar());
            int principal = Principal(), componente = Componente();
            // The main equipment's serial is generated and always starts with "ss ".
            Assert.StartsWith("ss ", m_sitio.Sql($"select equipo_serial from equ_equipo where id = {principal}"));
            // The component takes its model and state from the type 10 and 11 entries. Its name
            // joins the model and branch names, for example "Modelo 1A2B3C4D - Sucursal 1A2B3C4D".
            Assert.Equal($"{principal}\t{modelo}\t{activo}\tModelo {k} - Sucursal {k}",
                m_sitio.Sql($"select id_equipo, id_catalogo_equipo, id_estadoEquipo, equipo from equ_equipo where id = {componente}"));
            // Expects four rows and no row for telefono, because a dfl- attribute writes the
            // branch's column instead. Non-list values keep option 0, and presion lands on the
            // component, not the main equipment.
            Assert.Equal(string.Join("\n", $"{principal}\t{nota}\thola\t0\t{lista}", $"{principal}\t{tipo}\tcomentario\t{split}\t{lista}",
                $"{principal}\t{foto}\t\t0\t{lista}", $"{componente}\t{presion}\t30\t0\t{lista}"),
                m_sitio.Sql($"select id_equipo, id_atributo, equipoAtributo, id_opcionAtributo, id_pruebaCheckList from equ_equipoAtributo where id_equipo in ({principal}, {componente}) and active = 1 order by id"));
            // a dfl- attribute writes the branch's own column
            Assert.Equal("555-" + k, m_sitio.Sql($"select telefono from ter_sucursal where id = {suc}"));
        }

        [Fact]
        public void GetChecklist_ArmaLaPlantillaYLosValoresDeSucursalEquipoYComponentes()
        {
            // before the survey: the template, the branch's name and no equipment
            var antes = m_sitio.Enviar("GET", "api/activos/" + suc, null, m_token).Json["checklist"];
            // Seven entries: the five attributes linked to the list, plus the type 10 and type 11
            // entries that the later checks find.
            Assert.Equal(7, antes["plantilla_atributos"].Count());
            Assert.Equal("Sucursal " + k, (string)antes["sucursal"]["sucursal"]);
            // With no equipment yet, id_equipo comes back as 0.
            Assert.Equal(0, (int)antes["equipo"]["id_equipo"]);
            Levantar();
            var r = m_sitio.Enviar("GET", "api/activos/" + suc, null, m_token);
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            var lista = r.Json["checklist"];
            Assert.Equal(this.lista, (int)lista["id_lista"]);
            var plantilla = (JArray)lista["plantilla_atributos"];
            // vrDefecto comes from the text of the list-attribute link ('def') for nota. For the
            // dfl- telefono it comes from the branch's column after the survey.
            Assert.Equal("def", (string)plantilla.First(a => (int)a["id"] == nota)["vrDefecto"]);
            Assert.Equal("555-" + k, (string)plantilla.First(a => (int)a["id"] == telefono)["vrDefecto"]);
            // Assert.Equal on sequences is order-sensitive, so the options must come back in
            // insertion order: Split, then Central.
            Assert.Equal(new[] { split, central }, plantilla.First(a => (int)a["id"] == tipo)["opciones"].Select(o => (int)o["id"]));
            var modelos = plantilla.First(a => (int)a["tipo"] == 10);
            // The model entry carries the family's id and offers the catalog models of that
            // family.
            Assert.Equal(familia, (int)modelos["id"]);
            Assert.Equal(new[] { modelo }, modelos["opciones"].Select(o => (int)o["id"]));
            // The state entry also offers inactive states, such as baja (activo = 0).
            Assert.Contains(plantilla, a => (int)a["tipo"] == 11 && a["opciones"].Any(o => (int)o["id"] == baja));

            Assert.Equal("Sucursal " + k, (string)lista["sucursal"]["sucursal"]);
            // nota sits in the 'suc' section, so its value appears under the branch. tipo sits in
            // 'equ', so it appears under the equipment.
            Assert.Equal("hola", (string)lista["sucursal"]["sucursal_secciones"][0]["atributos"].First(a => (int)a["id"] == nota)["valorActual"]);
            var equipo = lista["equipo"];
            Assert.Equal(Principal(), (int)equipo["id_equipo"]);
            var tipoActual = equipo["equipo_secciones"][0]["atributos"].First(a => (int)a["id"] == tipo);
            // For a list attribute, valorActual is an array of option ids, and the free text comes
            // back separately as comentario.
            Assert.Equal(new[] { split }, tipoActual["valorActual"].Select(v => (int)v));
            Assert.Equal("comentario", (string)tipoActual["comentario"]);
            var componente = lista["secciones_componentes"][0]["componentes"][0];
            // id_componente is compared as text, since the response gives it as a string.
            Assert.Equal(Componente().ToString(), (string)componente["id_componente"]);
            Assert.Equal("30", (string)componente["atributos"].First(a => (int)a["id"] == presion)["valorActual"]);
            Assert.Equal(new[] { modelo }, componente["atributos"].Last(a => (int)a["id"] == familia)["valorActual"].Select(v => (int)v));
        }

        [Fact]
        public void ActArcInv_GuardaLaImagenDelAtributoEnLaCarpetaDelEquipo_YLaReemplazaConUnaSolaFila()
        {
            Levantar();
            int principal = Principal();
            byte[] imagen = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            // Posts the bytes as base64 for the foto attribute of this branch's main equipment and
            // returns the response body text.
            Func<byte[], string> subir = bytes => (string)m_sitio.Enviar("POST", "api/activos/actArcInv", new JObject { { "reporteInventarioArchivo", new JObject {
                { "sucursal", suc }, { "id_atributo", foto }, { "imagen", new JObject { { "base64", Convert.ToBase64String(bytes) } } } } } }, m_token).Json;
            // Counts the active file rows of the main equipment named Foto.png, which the code
            // names after the attribute plus .png.
            Func<string> activas = () => m_sitio.Sql($"select count(*) from gen_archivo where tabla = 'equ_equipo' and idObjeto = {principal} and archivo = 'Foto.png' and active = 1");
            // Two uploads with i = 8 and then 9 each leave exactly one active row. A repeat upload
            // therefore replaces the earlier file row instead of adding one.
            for (byte i = 8; i < 10; i++)
            {
                Assert.Equal("ok|", subir(new byte[] { 0x89, 0x50, 0x4E, 0x47, i }));
                Assert.Equal("1", activas());
            }
            Assert.Equal("ok|", subir(imagen));
            // The file lives under archivos/equ_equipo/{equipment id}/ and holds exactly the last
            // upload's bytes.
            string ruta = Path.Combine(Sitio.Raiz, "src", "BRIVINEX", "archivos", "equ_equipo", principal.ToString(), "Foto.png");
            Assert.Equal(imagen, File.ReadAllBytes(ruta));
            // The attribute's value becomes the stored file name.
            Assert.Equal("Foto.png", m_sitio.Sql($"select equipoAtributo from equ_equipoAtributo where id_equipo = {principal} and id_atributo = {foto} and active = 1"));
            Assert.Equal("1", activas());
            // the checklist then carries the image
            var atributos = m_sitio.Enviar("GET", "api/activos/" + suc, null, m_token).Json["checklist"]["equipo"]["equipo_secciones"][0]["atributos"];
            // GET reads the stored file back and returns it as base64 in valorActual.
            Assert.Equal(Convert.ToBase64String(imagen), (string)atributos.First(a => (int)a["id"] == foto)["valorActual"]);
            // the image of another attribute of the equipment leaves this one in force
            int plano = int.Parse(m_sitio.Sql($"insert into cat_atributo (atributo, id_tipoAtributo) values ('Plano', 7); set @p = last_insert_id();"
                + $" insert into equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo) values ({principal}, @p, ''); select @p;"));
            Assert.Equal("ok|", (string)m_sitio.Enviar("POST", "api/activos/actArcInv", new JObject { { "reporteInventarioArchivo", new JObject {
                { "sucursal", suc }, { "id_atributo", plano }, { "imagen", new JObject { { "base64", Convert.ToBase64String(imagen) } } } } } }, m_token).Json);
            Assert.Equal("1", activas());
        }

        [Fact]
        public void ActInv_ActualizaInactivaYRespondeSusErrores()
        {
            Levantar();
            int principal = Principal(), componente = Componente();
            // a new text value replaces the row; a new option replaces the selection
            Assert.Equal("ok|", (string)Inventario(new JObject { { "checklist_actualizar", JArray.FromObject(new object[] {
                new { id_atributo = nota, id_equipo = principal, texto = "chao" },
                new { id_atributo = tipo, id_equipo = principal, seleccionados = new[] { central }, texto = "otro" } }) } }).Json);
            // group_concat over the active rows returns only "chao". The old "hola" row is
            // therefore no longer active; otherwise the result would read "hola,chao".
            Assert.Equal("chao", m_sitio.Sql($"select group_concat(equipoAtributo) from equ_equipoAtributo where id_equipo = {principal} and id_atributo = {nota} and active = 1"));
            // The option and the comment text are stored together on the same row.
            Assert.Equal(central + "\totro", m_sitio.Sql($"select id_opcionAtributo, equipoAtributo from equ_equipoAtributo where id_equipo = {principal} and id_atributo = {tipo} and active = 1"));
            var equipo = m_sitio.Enviar("GET", "api/activos/" + suc, null, m_token).Json["checklist"]["equipo"];
            Assert.Equal(new[] { central }, equipo["equipo_secciones"][0]["atributos"].First(a => (int)a["id"] == tipo)["valorActual"].Select(v => (int)v));
            // a dfl- attribute that is not mandatory and comes without text keeps its value
            Assert.Equal("ok|", (string)Inventario(new JObject { { "checklist_actualizar", JArray.FromObject(new object[] {
                new { id_atributo = telefono, id_equipo = principal } }) } }).Json);
            Assert.Equal("555-" + k, m_sitio.Sql($"select telefono from ter_sucursal where id = {suc}"));
            // a state that is not active inactivates the component
            Assert.Equal("ok|", (string)Inventario(new JObject { { "checklist_actualizar", JArray.FromObject(new object[] {
                new { id_atributo = 0, id_equipo = componente, tipo = 11, seleccionados = new[] { baja } } }) } }).Json);
            // Setting the inactive state both records baja and sets the component's active flag to
            // 0.
            Assert.Equal($"{baja}\t0", m_sitio.Sql($"select id_estadoEquipo, active from equ_equipo where id = {componente}"));
            // eliminating the main equipment inactivates it with its components
            Assert.Equal("ok|", (string)Inventario(new JObject { { "checklist_eliminar", new JArray(new JObject { { "id_componente", principal } }) } }).Json);
            // sum(active) over the branch is 0: both the main equipment and its component are
            // inactive.
            Assert.Equal("0", m_sitio.Sql($"select sum(active) from equ_equipo where id_sucursal = {suc}"));

            // errors come back as text
            Assert.Equal("No existe el campo sucursal en reporteInventario",
                (string)m_sitio.Enviar("POST", "api/activos/actInv", new JObject { { "reporteInventario", new JObject() } }, m_token).Json);
            // tipo was seeded with esObligatorio = 1, so empty text fails. The message starts with
            // a space and the operation name.
            Assert.Equal(" actualizar: Es obligatorio valor para el id_atributo: " + tipo, (string)Inventario(new JObject { { "checklist_actualizar",
                JArray.FromObject(new object[] { new { id_atributo = tipo, id_equipo = principal, texto = "" } }) } }).Json);
            // A branch with no checklist seeded for it yields the missing-list message with its
            // id.
            int sinLista = int.Parse(m_sitio.Sql($"insert into ter_sucursal (sucursal) values ('Sin lista {k}'); select last_insert_id();"));
            Assert.Equal("No existe lista de chequeo con id_sucursal = " + sinLista, (string)m_sitio.Enviar("POST", "api/activos/actInv",
                new JObject { { "reporteInventario", new JObject { { "sucursal", sinLista } } } }, m_token).Json);
        }

        [Fact]
        public void GetChecklist_ConLaAppNuevaTomaElIdComoOrdenDeTrabajo()
        {
            Levantar();
            // Creates a work order document for this test's branch under a new subtype, then
            // returns that document's id.
            int ot = int.Parse(m_sitio.Sql($@"insert into doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, subtipoDocumento_codigo) values (2, 'OT {k}', 'OT{k}');
insert into doc_documento (id_subtipoDocumento, id_sucursal) values (last_insert_id(), {suc}); select last_insert_id();"));
            string nueva = m_sitio.Token("activos", "x", "appSamm", "1.4.3.1");
            var r = m_sitio.Enviar("GET", "api/activos/" + ot, null, nueva).Json["checklist"];
            Assert.Equal(lista, (int)r["id_lista"]);
            Assert.Equal(suc, (int)r["sucursal"]["id_sucursal"]);
        }
    }
}
