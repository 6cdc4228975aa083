/*
 * These tests drive the call-intake endpoints under api/cli/ingresoCall over HTTP against the one
 * running site shared through the "sitio" collection. Each test sets up its rows with raw SQL
 * through Sitio.Sql and with the helper Datos. It then calls an endpoint through Get or Post and
 * checks the JSON rows it returns, or reads back with SQL what a write left in the database.
 * Nothing is deleted between tests. Because many lookups use Single(), the codes they search for
 * are built from d.u rather than fixed text.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Servicios
{
    /// <summary>api/cli/ingresoCall: the call-intake lookups and writes (bearer token).</summary>
    [Collection("sitio")]
    public class IngresoCallTests
    {
        private readonly Sitio s;
        private readonly string token;
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test logs in once. The
        /// token comes back as "Bearer &lt;value&gt;", the form Enviar splits into the header's
        /// scheme and value.
        /// </summary>
        public IngresoCallTests(Sitio sitio) { s = sitio; token = sitio.Token(); }

        /// <summary>
        /// Both helpers prefix the route with the endpoint base and parse the body at once, so a
        /// reply whose body is not JSON throws from JToken.Parse instead of failing an assertion.
        /// </summary>
        private JToken Get(string ruta) => s.Enviar("GET", "api/cli/ingresoCall/" + ruta, null, token).Json;
        private JToken Post(string ruta, object cuerpo) => s.Enviar("POST", "api/cli/ingresoCall/" + ruta, cuerpo, token).Json;

        [Fact]
        public void User_DaLaFilaDelUsuario()
        {
            // Token logs in with its default admin/admin credentials, so the first seg_usuario row
            // returned has to be that user.
            Assert.Equal("admin", (string)Get("user")["seg_usuario"][0]["usuario"]);
        }

        [Fact]
        public void BusEquipos_FiltraPorPalabraYCliente_YSinOTQueCoincidaDaListaVacia()
        {
            var d = new Datos(s);
            // The search by keyword and client with porComponente "false" must find exactly one
            // equipment, the one whose code is "EQ" + d.u.
            var r = Post("busEquipos", new { porComponente = "false", palabraClave = "EQ" + d.u, idCliente = d.tercero, ot = "", documento_codigo = "" });
            Assert.Equal(d.equipo, (int)r["equ_equipo"].Single()["id"]);
            // The same keyword with porComponente "true" and client 0 must give an empty list, not
            // an error.
            Assert.Empty(Post("busEquipos", new { porComponente = "true", palabraClave = "EQ" + d.u, idCliente = 0, ot = "", documento_codigo = "" })["equ_equipo"]);
            d.Ot(s);
            // With "losdos", the number "7" and the prefix "OT" + d.u pick out the document coded
            // "OT"+d.u+"-7" (the code InfoServ expects). The equipment tied to that document is
            // then the single match, even though the keyword alone is only d.u.
            Assert.Equal(d.equipo, (int)Post("busEquipos", new { porComponente = "losdos", palabraClave = d.u, idCliente = 0, ot = "7", documento_codigo = "OT" + d.u })["equ_equipo"].Single()["id"]);
            // A prefix that matches no document gives an empty equ_equipo list, not an error.
            Assert.Empty(Post("busEquipos", new { porComponente = "losdos", palabraClave = d.u, idCliente = 0, ot = "", documento_codigo = "NADA" + d.u })["equ_equipo"]);
        }

        [Fact]
        public void BusOT_DaLaOTConSuTipoDeServicio()
        {
            var d = new Datos(s);
            int ot = d.Ot(s);
            // busOT takes the number and the prefix as separate fields, and Single() fails if zero
            // rows or more than one come back.
            var fila = Post("busOT", new { ot = "7", documento_codigo = "OT" + d.u })["documentoOT"].Single();
            Assert.Equal(ot, (int)fila["id"]);
            Assert.Equal("Correctivo " + d.u, (string)fila["tipoServicio"]);
        }

        [Fact]
        public void Cab_DaLaCabeceraConLaImagenPrincipal()
        {
            var d = new Datos(s);
            // Before any file or gen_archivo row exists, the image field is JSON null rather than
            // missing.
            Assert.Null(Get("cab/" + d.equipo)["equ_equipo"][0]["imagen"]);
            // The file goes where the site reads equipment files, under the repository root. Both
            // it and the gen_archivo row marked esPrincipal = 1 are needed before the header fills
            // the image.
            string carpeta = Path.Combine(Sitio.Raiz, "src/BRIVINEX/archivos/equ_equipo", d.equipo.ToString(), "principal");
            Directory.CreateDirectory(carpeta);
            File.WriteAllBytes(Path.Combine(carpeta, "foto.png"), new byte[] { 1, 2, 3 });
            s.Sql("INSERT INTO gen_archivo (idObjeto, tabla, archivo, esPrincipal) VALUES (" + d.equipo + ", 'equ_equipo', 'foto.png', 1)");
            try
            {
                var fila = Get("cab/" + d.equipo)["equ_equipo"][0];
                Assert.Equal("EQ" + d.u, (string)fila["codigo"]);
                Assert.Equal("Operativo " + d.u, (string)fila["estado"]);
                // The three bytes written above must come back as this exact text.
                Assert.Equal("AQID", (string)fila["imagen"]);
            }
            finally { Directory.Delete(Path.Combine(Sitio.Raiz, "src/BRIVINEX/archivos/equ_equipo", d.equipo.ToString()), true); }
        }

        [Fact]
        public void Info_DaLosDatosBasicos()
        {
            var d = new Datos(s);
            // info returns the office and client by their names, not their ids.
            var fila = Get("info/" + d.equipo)["infoBasica"][0];
            Assert.Equal("Oficina " + d.u, (string)fila["sucursal"]);
            Assert.Equal("Cliente " + d.u, (string)fila["tercero"]);
        }

        [Fact]
        public void Infoc_DaLosComponentes()
        {
            var d = new Datos(s);
            // A component is itself an equ_equipo row whose id_equipo points at the parent, so
            // infoc on the parent lists this row alone.
            s.Sql("INSERT INTO equ_equipo (equipo, equipo_codigo, id_equipo) VALUES ('Motor', 'C" + d.u + "', " + d.equipo + ")");
            Assert.Equal("C" + d.u, (string)Get("infoc/" + d.equipo)["componentes"].Single()["equipo_codigo"]);
        }

        [Fact]
        public void Infopm_DaLosPlanesDeMantenimiento()
        {
            var d = new Datos(s);
            s.Sql("INSERT INTO equ_planMantenimiento (id_equipo, planMantenimiento, frecuenciaDias) VALUES (" + d.equipo + ", 'Mensual " + d.u + "', 30)");
            Assert.Equal("Mensual " + d.u, (string)Get("infopm/" + d.equipo)["planesMtto"].Single()["planMantenimiento"]);
        }

        [Fact]
        public void InfoServ_DaLasOTsDelEquipo()
        {
            var d = new Datos(s);
            d.Ot(s);
            // Document codes come back as prefix and number joined by a dash.
            Assert.Equal("OT" + d.u + "-7", (string)Get("infoServ/" + d.equipo)["servicios"].Single()["documento_codigo"]);
        }

        [Fact]
        public void Infosol_DaLasSolicitudesDelEquipo()
        {
            var d = new Datos(s);
            int estado = Datos.Id(s, "INSERT INTO doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo) VALUES (1, 'Abierta " + d.u + "', 'A" + d.u + "')");
            // MIN(s.id) picks the lowest subtype with prefix SOL. An INSERT ... SELECT over an
            // aggregate always yields one row, so the request is created even when no such subtype
            // exists.
            int sol = Datos.Id(s, "INSERT INTO doc_documento (id_subtipoDocumento, documento_codigo, id_equipo, motivoServicio, id_estadoTipoDocumento) SELECT MIN(s.id), 'S" + d.u + "', " + d.equipo
                + ", 'No arranca', " + estado + " FROM doc_subtipoDocumento s WHERE s.prefijo = 'SOL'");
            var fila = Get("infosol/" + d.equipo)["solicitudesEquipo"].Single();
            // infosol renames columns: the document id arrives as idSol, motivoServicio as
            // observacion and the state name as estado.
            Assert.Equal(sol, (int)fila["idSol"]);
            Assert.Equal("No arranca", (string)fila["observacion"]);
            Assert.Equal("Abierta " + d.u, (string)fila["estado"]);
        }

        [Fact]
        public void Tpserv_DaLosTiposActivos()
        {
            // Two types are inserted with fixed codes, one active and one not. The checks look at
            // the whole response text, so rows left by earlier runs do not break them.
            s.Sql("INSERT INTO gen_tipoServicio (tipoServicio, tipoServicio_codigo, active) VALUES ('Activo', 'TA1', 1), ('Inactivo', 'TI1', 0)");
            string r = Get("tpserv").ToString();
            Assert.Contains("TA1", r);
            Assert.DoesNotContain("TI1", r);
        }

        [Fact]
        public void TpservTercero_DaLosTiposConfiguradosParaElCliente()
        {
            var d = new Datos(s);
            int tipo = Datos.Id(s, "INSERT INTO gen_tipoServicio (tipoServicio, tipoServicio_codigo) VALUES ('Preventivo', 'P" + d.u + "')");
            // The type is linked to the client only through gen_configuracionServicio, and
            // tpserv/{tercero} must return just that one type.
            s.Sql("INSERT INTO gen_configuracionServicio (id_tercero, id_tipoServicio) VALUES (" + d.tercero + ", " + tipo + ")");
            Assert.Equal("P" + d.u, (string)Get("tpserv/" + d.tercero)["gen_tipoServicio"].Single()["tipoServicio_codigo"]);
        }

        [Fact]
        public void Dpto_DaLosDepartamentosActivos()
        {
            s.Sql("INSERT INTO ort_departamentoSolicitud (departamentoSolicitud, departamentoSolicitud_codigo) VALUES ('Redes', 'DPTO-RED')");
            Assert.Contains("DPTO-RED", Get("dpto").ToString());
        }

        [Fact]
        public void Catot_DaElCatalogoDelTipoDeServicioParaElCliente()
        {
            var d = new Datos(s);
            int tipo = Datos.Id(s, "INSERT INTO gen_tipoServicio (tipoServicio) VALUES ('T')");
            int cat = Datos.Id(s, "INSERT INTO cat_catalogo (catalogo, catalogo_codigo) VALUES ('Cambio', 'K" + d.u + "')");
            // The catalogue is bound to both the service type and the client. The second request,
            // with client 0, must then return nothing for the same type.
            s.Sql("INSERT INTO cat_catalogo_tipoServicio (id_catalogo, id_tipoServicio, id_tercero) VALUES (" + cat + ", " + tipo + ", " + d.tercero + ")");
            Assert.Equal("K" + d.u, (string)Get("catot/" + tipo + "/" + d.tercero)["catalogosOT"].Single()["catalogo_codigo"]);
            Assert.Empty(Get("catot/" + tipo + "/0")["catalogosOT"]);
        }

        [Fact]
        public void Catsol_DaElCatalogoDeTipo3()
        {
            // The subtype belongs to catalogue type 3, which is the only link that makes the
            // catalogue appear in catsol.
            int sub = Datos.Id(s, "INSERT INTO cat_subtipoCatalogo (id_tipoCatalogo, subtipoCatalogo) VALUES (3, 'Sol')");
            s.Sql("INSERT INTO cat_catalogo (id_subtipoCatalogo, catalogo, catalogo_codigo) VALUES (" + sub + ", 'Ruido', 'CSOL-1')");
            Assert.Contains("CSOL-1", Get("catsol").ToString());
        }

        [Fact]
        public void Atbot_DaLosAtributosDeOTQueMuestraLaOpcion()
        {
            var d = new Datos(s);
            // The attribute has to be tied both to an OT subtype (document type 2) and to the
            // option. atbot then looks the attribute up by equipment and option code.
            int sub = Datos.Id(s, "INSERT INTO doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, prefijo) VALUES (2, 'OT', 'A" + d.u + "')");
            int atr = Datos.Id(s, "INSERT INTO cat_atributo (atributo, atributo_codigo) VALUES ('Piso', 'AT" + d.u + "')");
            int opc = Datos.Id(s, "INSERT INTO equ_opcionAtributo (id_atributo, opcionAtributo, opcionAtributo_codigo) VALUES (" + atr + ", 'Alto', 'OA" + d.u + "')");
            s.Sql("INSERT INTO doc_subtipoDocumento_atributo (id_subtipoDocumento, id_atributo, obligatorio) VALUES (" + sub + ", " + atr + ", 1);"
                + "INSERT INTO cat_atributo_opcionAtributo (id_opcionAtributo, id_atributo) VALUES (" + opc + ", " + atr + ")");
            Assert.Equal("AT" + d.u, (string)Get("atbot/" + d.equipo + "/OA" + d.u)["atributosOT"].Single()["atributo_codigo"]);
        }

        [Fact]
        public void Opcatb_DaLasOpcionesDependientes()
        {
            var d = new Datos(s);
            // Dependent options are stored per equipment and per parent option code, the two parts
            // of the opcatb route.
            s.Sql("INSERT INTO equ_opcionAtributoDependiente (id_equipo, opcionAtributo_codigo, opcionAtributoDependiente, opcionAtributoDependiente_codigo) VALUES (" + d.equipo + ", 'OA" + d.u + "', 'Bajo', 'OD" + d.u + "')");
            Assert.Equal("OD" + d.u, (string)Get("opcatb/" + d.equipo + "/OA" + d.u)["opcAtributosDpt"].Single()["opcionAtributoDependiente_codigo"]);
        }

        [Fact]
        public void Catact_DaLasActividadesActivas()
        {
            int sub = Datos.Id(s, "INSERT INTO cat_subtipoCatalogo (id_tipoCatalogo, subtipoCatalogo) VALUES (3, 'Actividades')");
            // The mariadb client runs the statements in order, so ACT-2 is already inactive when
            // catact is called.
            s.Sql("INSERT INTO cat_catalogo (id_subTipoCatalogo, catalogo, catalogo_codigo) VALUES (" + sub + ", 'Lubricar', 'ACT-1'), (" + sub + ", 'Pintar', 'ACT-2');"
                + "UPDATE cat_catalogo SET active = 0 WHERE catalogo_codigo = 'ACT-2'");
            string r = Get("catact").ToString();
            Assert.Contains("ACT-1", r);
            Assert.DoesNotContain("ACT-2", r);
        }

        [Fact]
        public void TerC_DaLosClientesActivos()
        {
            var d = new Datos(s);
            // The client made by Datos is active, so its nit shows up somewhere in terC's output.
            Assert.Contains(d.nit, Get("terC").ToString());
        }

        [Fact]
        public void OtSELVIRO_LeeElCasoDeLaUltimaNota_OSusMensajes_YSinNotaDaError()
        {
            var d = new Datos(s);
            int ot = d.Ot(s);
            // With no note recorded for the OT yet, the endpoint answers respuesta 402.
            Assert.Equal(402, (int)Get("otSELVIRO/" + ot)["respuesta"]);
            // A note whose JSON has code "200" yields its numCaso as descripcion.
            s.Sql("INSERT INTO doc_documento_estadoTipoDocumento (id_documento, notas) VALUES (" + ot + ", '{\"code\":\"200\",\"numCaso\":\"CASO-" + d.u + "\"}')");
            Assert.Equal("CASO-" + d.u, (string)Get("otSELVIRO/" + ot)["descripcion"]);
            // A newer note with no "code" but an objectResponse list makes the reply use that
            // note. Its messages are joined, each followed by a newline: m1 and m2 give
            // "m1\nm2\n".
            s.Sql("INSERT INTO doc_documento_estadoTipoDocumento (id_documento, notas) VALUES (" + ot + ", '{\"codeX\":1,\"objectResponse\":[{\"message\":\"m1\"},{\"message\":\"m2\"}]}')");
            Assert.Equal("m1\nm2\n", (string)Get("otSELVIRO/" + ot)["descripcion"]);
        }

        [Fact]
        public void CamposOt_DaLoQuePideCadaCampo()
        {
            // The row is inserted only if no telefono column is described yet, so reruns keep a
            // single row. camposOt then keys its answer by column name, mapping requerido to
            // esObligatorio and expresionRegular to expReg.
            s.Sql("INSERT INTO _columnas (tabla, columna, requerido, tipo, tamano, expresionRegular) SELECT 'doc_documento', 'telefono', 1, 'varchar', '100', '^[0-9]+$' FROM DUAL "
                + "WHERE NOT EXISTS (SELECT 1 FROM _columnas WHERE columna = 'telefono')");
            var campo = Get("camposOt")["telefono"];
            Assert.True((bool)campo["esObligatorio"]);
            Assert.Equal("^[0-9]+$", (string)campo["expReg"]);
        }

        [Fact]
        public void SistemasXEquipo_DaLosSistemasDelEquipo()
        {
            var d = new Datos(s);
            s.Sql("INSERT INTO equ_sistema (id_equipo, sistema, sistema_codigo) VALUES (" + d.equipo + ", 'Eléctrico', 'SI" + d.u + "')");
            // Unlike the other lookups, this reply is a bare array, not an object with a named
            // list.
            Assert.Equal("SI" + d.u, (string)Get("sistemasXEquipo/" + d.equipo).Single()["sistema_codigo"]);
        }

        [Fact]
        public void Reaot_CreaLaOTDeReaperturaConLaActividadDeGarantia()
        {
            var d = new Datos(s);
            int ot = d.Ot(s);
            int cat = Datos.Id(s, "INSERT INTO cat_catalogo (catalogo, catalogo_codigo, codigoInventario) VALUES ('Garantía', 'G" + d.u + "', 'G" + d.u + "')");
            // The guarantee item is bound to the very service type of the OT being reopened, read
            // from doc_documento, with esGarantia = 1.
            s.Sql("INSERT INTO cat_catalogo_tipoServicio (id_catalogo, id_tipoServicio, esGarantia) SELECT " + cat + ", id_tipoServicio, 1 FROM doc_documento WHERE id = " + ot);
            var r = Post("reaot", new { idOT = ot, doc_documento_ot = new { motivoServicio = "Volvió a fallar" } });
            // The reopening gets the original code plus "-1": "OT"+d.u+"-7" becomes
            // "OT"+d.u+"-7-1".
            Assert.Equal("OT" + d.u + "-7-1", (string)r["codigo"]);
            int nueva = (int)r["id"];
            // The new document points back at the original through id_documento_origen and keeps
            // the motive sent. Its department is the one coded "D" + d.u.
            Assert.Equal(ot + "\tVolvió a fallar\tD" + d.u, s.Sql("SELECT d.id_documento_origen, d.motivoServicio, dep.departamentoSolicitud_codigo FROM doc_documento d "
                + "JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud WHERE d.id = " + nueva));
            // One item line is expected: the guarantee code with quantity 1, printed by the client
            // as "1.0000".
            Assert.Equal("G" + d.u + "\t1.0000", s.Sql("SELECT item_codigo, cantidad FROM doc_itemDocumento WHERE id_documento = " + nueva));
        }

        [Fact]
        public void Aprot_CambiaElEstadoConSusNotas_YSinIdNoHaceNada()
        {
            var d = new Datos(s);
            int ot = d.Ot(s);
            // Both inserts run only when the row is absent, so reruns neither duplicate the APR
            // state for document type 2 nor add a second session for user 1.
            s.Sql("INSERT INTO doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo) SELECT 2, 'Aprobada', 'APR' FROM DUAL WHERE NOT EXISTS "
                + "(SELECT 1 FROM doc_estadoTipoDocumento WHERE id_tipoDocumento = 2 AND estadoTipoDocumento_codigo = 'APR');"
                + "INSERT INTO seg_sesion (sesion, id_usuario_creo) SELECT 'S-1', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM seg_sesion WHERE id_usuario_creo = 1 AND sesion <> 'ok')");
            var r = Post("aprot", new { id = ot, estado = "APR", notas = "Aprobada por " + d.u });
            Assert.Equal(200, (int)r["respuesta"]);
            // The state is changed by its code, and the notes end up as mensaje in the state
            // history. A second history row would add a line and fail the comparison.
            Assert.Equal("APR\tAprobada por " + d.u, s.Sql("SELECT e.estadoTipoDocumento_codigo, h.mensaje FROM doc_documento d JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento "
                + "JOIN doc_documento_estadoTipoDocumento h ON h.id_documento = d.id WHERE d.id = " + ot));
            // An id that is not a number is answered with "No llega ID" rather than an HTTP error.
            Assert.Equal("No llega ID", (string)Post("aprot", new { id = "x", estado = "APR", notas = "" })["descripcion"]);
        }

        [Fact]
        public void Inactof_InactivaElEquipo()
        {
            var d = new Datos(s);
            // The reply carries the updated equipment row with active false, and the database
            // holds 0.
            Assert.False((bool)Post("inactof/" + d.equipo, new { motivo = "baja" })["equipo"][0]["active"]);
            Assert.Equal("0", s.Sql("SELECT active FROM equ_equipo WHERE id = " + d.equipo));
        }

        [Fact]
        public void Insot_CreaLaOTConLosDatosDelEquipo_YLaHallaBusOT()
        {
            var d = new Datos(s);
            int sub = Datos.Id(s, "INSERT INTO doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, prefijo) VALUES (2, 'OT', 'I" + d.u + "')");
            // insot takes an array under doc_documento_ot, with subtipodocumento as a string, and
            // answers with an array whose first element holds the new id.
            var r = s.Enviar("POST", "api/cli/ingresoCall/insot", new { doc_documento_ot = new[] { new { id_equipo = d.equipo, subtipodocumento = sub.ToString(), motivoServicio = "Ruido" } } }, token).Json[0];
            int id = (int)r["id"];
            // Client, office, zone 3 and the address "Piso 1" are filled in from the equipment,
            // and the date is today. It is formatted yyyy-MM-dd to match how the client prints
            // DATE.
            Assert.Equal(d.tercero + "\t" + d.sucursal + "\t3\tPiso 1\t" + System.DateTime.Today.ToString("yyyy-MM-dd"),
                s.Sql("SELECT id_tercero_cliente, id_sucursal, id_zona, direccionUbicacion, DATE(fecha_fh) FROM doc_documento WHERE id = " + id));
            // The first document of the new subtype is numbered 1, so busOT finds it by "1" and
            // its prefix.
            Assert.Equal(id, (int)Post("busOT", new { ot = "1", documento_codigo = "I" + d.u })["documentoOT"].Single()["id"]);
        }

        [Fact]
        public void Inssol_CreaLaSolicitudConLosDatosDelEquipo_YLaHallaInfosol()
        {
            var d = new Datos(s);
            // The subtype id is read as text. If no SOL subtype exists, MIN gives NULL and
            // int.Parse throws.
            int sub = int.Parse(s.Sql("SELECT MIN(id) FROM doc_subtipoDocumento WHERE prefijo = 'SOL'"));
            var r = s.Enviar("POST", "api/cli/ingresoCall/inssol", new { doc_documento_solicitud = new[] { new { id_equipo = d.equipo, subtipodocumento = sub.ToString(), motivoServicio = "Gotea " + d.u } } }, token).Json[0];
            int id = (int)r["id"];
            // Besides the client, the request gets telephone 777 and address "Piso 1", and
            // solucionTelefonica is 0.
            Assert.Equal(d.tercero + "\t777\tPiso 1\t0", s.Sql("SELECT id_tercero_cliente, telefono, direccion, solucionTelefonica FROM doc_documento WHERE id = " + id));
            var fila = Get("infosol/" + d.equipo)["solicitudesEquipo"].Single();
            Assert.Equal(id, (int)fila["idSol"]);
            Assert.Equal("Gotea " + d.u, (string)fila["observacion"]);
        }
    }
}
