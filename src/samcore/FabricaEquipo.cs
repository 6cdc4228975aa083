/*
 * Creates, updates, reads and deactivates equipment (equ_equipo) and its attribute readings
 * (equ_equipoAtributo) for an API. FabricaEquipo returns a GestionEquipo bound to a user id, eid
 * and uid. Writes go through the data-layer entities: JSON fields are mapped onto equ_equipo
 * properties by name through reflection, and attribute readings are first validated against
 * existing equipment and attribute ids. Reads run parameterized queries and return JObjects or
 * named DataTables. Methods report status as "ok|", "schema|", "noexist|" or "error|" texts.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>
    /// The equipment logic. One instance may be used from several threads at once (Parallel.ForEach): it keeps
    /// no state besides the user it acts for and never reads HttpContext.
    /// </summary>
    public interface IEquipo
    {
        string f_str_agregarEquipo(JObject p_job_equipo, ref equ_equipo p_equ_equipo);
        string f_str_actualizarEquipo(JObject p_job_equipo, ref equ_equipo p_equ_equipo);
        JObject f_job_obtenerEquipo_CamposMostrarApi(string p_str_serial);
        JObject f_job_atributosEquipo(string p_str_serial);
        Tuple<respuesta, string> f_str_crearEquipoAtributo(JObject p_job_equipoAtributo, out equ_equipoAtributo p_equ_equipoAtributo);
        Tuple<respuesta, string> f_guardarCaracteristicas(JObject p_job_equipoAtributo, out equ_equipoAtributo p_equ_equipoAtributo);
        string f_str_registrarEvento(JObject p_job_evento);
        JToken f_jar_variablesEquipo(int p_int_idEquipo);
        DataTable f_dta_ConsultarEquipo(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_eid);
        DataTable f_dtt_ConsultarInfoBasicaEquipo(int p_int_idEquipo);
        DataTable f_dtt_datosComponentesEquipo(int p_int_idEquipo);
        DataTable f_dtt_planesMttoEquipo(int p_int_idEquipo);
        DataTable f_dtt_serviciosEquipo(int p_int_idEquipo);
        DataTable f_dtt_InactivarEquipo(int p_int_idEquipo);
    }

    public static class FabricaEquipo
    {
        public static IEquipo f_str_CrearEquipo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionEquipo(p_int_idUsuario, p_str_eid, p_str_uid);
        }

        public static IEquipo f_str_CrearEquipo(int p_int_idUsuario, string p_str_eid)
        {
            // The uid falls back to the licencia app setting, or to an empty string when that
            // setting is missing.
            return new GestionEquipo(p_int_idUsuario, p_str_eid, ConfigurationManager.AppSettings["licencia"] ?? "");
        }
    }

    public class GestionEquipo : IEquipo
    {
        // columns the API neither shows nor lets a client write
        private static readonly string[] m_arr_control = { "id", "uid", "eid", "active", "id_usuario_creo", "id_usuario_modifico" };
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionEquipo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public string f_str_agregarEquipo(JObject p_job_equipo, ref equ_equipo p_equ_equipo)
        {
            // p_equ_equipo is replaced by a new entity even when validation fails, so the caller
            // always sees the object that was filled.
            p_equ_equipo = new equ_equipo(m_int_idUsuario);
            string error = f_str_asignarCampos(p_job_equipo, p_equ_equipo);
            if (error != "")
                return error;
            // When no name is given, the serial is used as the name.
            if (string.IsNullOrEmpty(p_equ_equipo.a_str_equipo))
                p_equ_equipo.a_str_equipo = p_equ_equipo.a_str_equipo_serial;
            return p_equ_equipo.f_strInsertar(m_str_uid, m_str_eid);
        }

        public string f_str_actualizarEquipo(JObject p_job_equipo, ref equ_equipo p_equ_equipo)
        {
            string serial = (string)p_job_equipo["equipo_serial"];
            // The serial in the JSON is the only key, and an id of 0 means no equipment has it.
            int id = new ConsultaBD().f_int_buscarValor("equipo_serial", serial, "equ_equipo");
            // The entity is created before the check, so the caller gets an object even for an
            // unknown serial.
            p_equ_equipo = new equ_equipo(id, m_int_idUsuario);
            if (id == 0)
                return "noexist|No existe el equipo " + serial;
            // Only fields present in the JSON are set. All other properties are left as the entity
            // holds them.
            string error = f_str_asignarCampos(p_job_equipo, p_equ_equipo);
            return error != "" ? error : p_equ_equipo.f_strActualizar();
        }

        public JObject f_job_obtenerEquipo_CamposMostrarApi(string p_str_serial)
        {
            var resultado = new JObject();
            DataTable fila = tablas.f_dtt_ejecutarParametros("select * from equ_equipo where equipo_serial = @p0", p_str_serial);
            // An unknown serial gives an empty JObject, not null.
            if (fila.Rows.Count == 0)
                return resultado;
            // The id is added here first. The loop then skips it along with the other control
            // columns, so it appears once.
            resultado.Add("id", Convert.ToInt32(fila.Rows[0]["id"]));
            foreach (DataColumn columna in fila.Columns)
            {
                if (m_arr_control.Contains(columna.ColumnName, StringComparer.OrdinalIgnoreCase))
                    continue;
                object valor = fila.Rows[0][columna];
                // the ids of other tables are auxiliary fields, not shown as such
                string nombre = columna.ColumnName.StartsWith("id_", StringComparison.OrdinalIgnoreCase) ? columna.ColumnName + "_aux" : columna.ColumnName;
                // A column id_catalogo_equipo is returned as id_catalogo_equipo_aux, and DBNull
                // becomes a JSON null.
                resultado.Add(nombre, valor == DBNull.Value ? JValue.CreateNull() : JToken.FromObject(valor));
            }
            return resultado;
        }

        public JObject f_job_atributosEquipo(string p_str_serial)
        {
            // For each attribute, only the active row with the highest id is returned, whatever
            // its fecha_ff. f_jar_variablesEquipo picks by fecha_ff instead.
            DataTable atributos = tablas.f_dtt_ejecutarParametros(
                "select ea.id, ea.id_atributo, a.atributo, a.atributo_codigo, ea.equipoAtributo, ea.fecha_ff from equ_equipoAtributo ea "
                + "join equ_equipo e on e.id = ea.id_equipo left join cat_atributo a on a.id = ea.id_atributo "
                + "where e.equipo_serial = @p0 and ea.active = 1 and ea.id = (select max(x.id) from equ_equipoAtributo x "
                + "where x.id_equipo = ea.id_equipo and x.id_atributo = ea.id_atributo and x.active = 1) order by ea.id_atributo", p_str_serial);
            // Json.NET writes one object per row. An unknown serial gives an empty array under the
            // key.
            return new JObject { { "equ_equipoAtributo", JArray.FromObject(atributos) } };
        }

        public Tuple<respuesta, string> f_str_crearEquipoAtributo(JObject p_job_equipoAtributo, out equ_equipoAtributo p_equ_equipoAtributo)
        {
            // Every call inserts a new row, so repeated readings build a history instead of
            // overwriting one another.
            p_equ_equipoAtributo = new equ_equipoAtributo(m_int_idUsuario);
            // Validation runs before anything is written. On failure, the out entity stays new and
            // empty.
            string error = f_str_validarEquipoAtributo(p_job_equipoAtributo);
            if (error != "")
                return Tuple.Create(respuesta.error, error);
            s_asignarValor(p_job_equipoAtributo, p_equ_equipoAtributo);
            error = p_equ_equipoAtributo.f_strInsertar(m_str_uid, m_str_eid);
            return error == "" ? Tuple.Create(respuesta.ok, "ok|") : Tuple.Create(respuesta.error, "error|" + error);
        }

        public Tuple<respuesta, string> f_guardarCaracteristicas(JObject p_job_equipoAtributo, out equ_equipoAtributo p_equ_equipoAtributo)
        {
            p_equ_equipoAtributo = new equ_equipoAtributo(m_int_idUsuario);
            string error = f_str_validarEquipoAtributo(p_job_equipoAtributo);
            if (error != "")
                return Tuple.Create(respuesta.error, error);
            // a characteristic has one value per equipment and attribute (outside work orders and reports): kept up to date
            DataTable actual = tablas.f_dtt_ejecutarParametros("select max(id) from equ_equipoAtributo where id_equipo = @p0 and id_atributo = @p1 and active = 1 and [id_documento.ot] = 0 and id_reporteTecnico = 0",
                (int)p_job_equipoAtributo["id_equipo"], (int)p_job_equipoAtributo["id_atributo"]);
            // max(id) always returns one row, holding NULL when nothing matches. The DBNull test
            // therefore decides between updating the latest row and inserting a new one.
            if (actual.Rows[0][0] != DBNull.Value)
                p_equ_equipoAtributo = new equ_equipoAtributo(Convert.ToInt32(actual.Rows[0][0]), m_int_idUsuario);
            // Values are set after loading, so they overwrite the stored reading.
            // id_opcionAtributo keeps its stored value when the JSON omits it.
            s_asignarValor(p_job_equipoAtributo, p_equ_equipoAtributo);
            error = p_equ_equipoAtributo.a_int_id > 0 ? p_equ_equipoAtributo.f_strActualizar() : p_equ_equipoAtributo.f_strInsertar(m_str_uid, m_str_eid);
            return error == "" ? Tuple.Create(respuesta.ok, "ok|") : Tuple.Create(respuesta.error, "error|" + error);
        }

        public string f_str_registrarEvento(JObject p_job_evento)
        {
            try
            {
                // A missing fecha_fh takes the server's current time. A value that does not
                // convert throws and is returned as "error|".
                DateTime fecha = p_job_evento["fecha_fh"] != null ? (DateTime)p_job_evento["fecha_fh"] : DateTime.Now;
                // The whole event is also stored, compact, as detalle, and an empty eid is stored
                // as "01". The result is whatever the non-query call returns, as text, not an
                // "ok|" status.
                return tablas.f_lng_ejecutarNoConsulta("insert into dis_evento (codigo, evento, fecha_fh, detalle, uid, eid, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    (string)p_job_evento["codigo"], (string)p_job_evento["evento"], fecha, p_job_evento.ToString(Formatting.None), m_str_uid, string.IsNullOrEmpty(m_str_eid) ? "01" : m_str_eid, m_int_idUsuario).ToString();
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }

        public JToken f_jar_variablesEquipo(int p_int_idEquipo)
        {
            // Lists the variable attributes (esVariable = 1) of the equipment's catalogue in its
            // configured order. Each comes with its latest active reading by fecha_ff, then id,
            // and valorActual and fecha_ff are null where no reading exists.
            return JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id id_atributo, a.atributo, a.atributo_codigo, a.valorMinimo, a.ValorMaximo, "
                + "(select x.equipoAtributo from equ_equipoAtributo x where x.id_equipo = e.id and x.id_atributo = a.id and x.active = 1 order by x.fecha_ff desc, x.id desc limit 1) valorActual, "
                + "(select max(x.fecha_ff) from equ_equipoAtributo x where x.id_equipo = e.id and x.id_atributo = a.id and x.active = 1) fecha_ff "
                + "from equ_equipo e join cat_catalogo_atributo ca on ca.id_catalogo = e.id_catalogo_equipo and ca.active = 1 "
                + "join cat_atributo a on a.id = ca.id_atributo and a.active = 1 and a.esVariable = 1 where e.id = @p0 order by ca.orden, a.id", p_int_idEquipo));
        }

        /// <summary>Sets each JSON field that is a column of equ_equipo through its property (a_int_x, a_str_x...).</summary>
        private static string f_str_asignarCampos(JObject p_job_equipo, equ_equipo p_equ_equipo)
        {
            // Control columns and fields with no matching property are skipped without any error.
            foreach (var campo in p_job_equipo.Properties())
            {
                if (m_arr_control.Contains(campo.Name, StringComparer.OrdinalIgnoreCase))
                    continue;
                // A property matches when the text after its second underscore equals the field
                // name, ignoring case. a_str_equipo_serial gives equipo_serial, and
                // a_int_id_catalogo_equipo gives id_catalogo_equipo. Names of six characters or
                // fewer never match.
                var propiedad = typeof(equ_equipo).GetProperties().FirstOrDefault(p => p.Name.Length > 6 && p.Name.StartsWith("a_")
                    && p.Name.Substring(p.Name.IndexOf('_', 2) + 1).Equals(campo.Name, StringComparison.OrdinalIgnoreCase));
                if (propiedad == null)
                    continue;
                try
                {
                    // A JSON null is passed as null rather than converted to the property's type.
                    propiedad.SetValue(p_equ_equipo, campo.Value.Type == JTokenType.Null ? null : campo.Value.ToObject(propiedad.PropertyType));
                }
                catch (Exception)
                {
                    // The first value that does not convert ends the loop, and properties set
                    // before it stay set on the entity.
                    return "schema|El campo " + campo.Name + " no tiene un valor valido: " + campo.Value;
                }
            }
            return "";
        }

        private static string f_str_validarEquipoAtributo(JObject p_job_equipoAtributo)
        {
            int idEquipo, idAtributo;
            // The ids are read through their text form, so both 12 and "12" pass.
            if (!int.TryParse((string)p_job_equipoAtributo["id_equipo"], out idEquipo) || !int.TryParse((string)p_job_equipoAtributo["id_atributo"], out idAtributo))
                return "schema|Son requeridos los campos id_equipo e id_atributo.";
            if (p_job_equipoAtributo["equipoAtributo"] == null)
                return "schema|Es requerido el campo equipoAtributo.";
            // Existence is checked by id only; active flags are not considered.
            if (tablas.f_dtt_ejecutarParametros("select id from equ_equipo where id = @p0", idEquipo).Rows.Count == 0)
                return "noexist|No existe el equipo " + idEquipo;
            if (tablas.f_dtt_ejecutarParametros("select id from cat_atributo where id = @p0", idAtributo).Rows.Count == 0)
                return "noexist|No existe el atributo " + idAtributo;
            return "";
        }

        private static void s_asignarValor(JObject p_job_equipoAtributo, equ_equipoAtributo p_equ_equipoAtributo)
        {
            p_equ_equipoAtributo.a_int_id_equipo = (int)p_job_equipoAtributo["id_equipo"];
            p_equ_equipoAtributo.a_int_id_atributo = (int)p_job_equipoAtributo["id_atributo"];
            p_equ_equipoAtributo.a_str_equipoAtributo = (string)p_job_equipoAtributo["equipoAtributo"];
            if (p_job_equipoAtributo["id_opcionAtributo"] != null)
                p_equ_equipoAtributo.a_int_id_opcionAtributo = (int)p_job_equipoAtributo["id_opcionAtributo"];
            // A missing fecha_ff takes the current time, also when an existing characteristic is
            // updated.
            p_equ_equipoAtributo.a_dat_fecha_ff = p_job_equipoAtributo["fecha_ff"] != null ? (DateTime)p_job_equipoAtributo["fecha_ff"] : DateTime.Now;
        }

        public DataTable f_dta_ConsultarEquipo(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_eid)
        {
            // Filter, order and field list are handed as given to the generic query on equ_equipo.
            return tablas.f_dtt_consultar("equ_equipo", p_str_filtro, p_str_orden, p_str_campos);
        }

        public DataTable f_dtt_ConsultarInfoBasicaEquipo(int p_int_idEquipo)
        {
            // Reads from view_equ_equipo, whose joined names stand in for the raw ids of tercero,
            // sucursal and estado. An unknown id gives an empty table.
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, equipo, equipo_codigo, equipo_serial, ter_tercero_tercero tercero, ter_sucursal_sucursal sucursal, "
                + "ubicacion, nombreContacto, telefonoContacto, equ_estadoEquipo_estadoEquipo estado from view_equ_equipo where id = @p0", p_int_idEquipo);
            // Each query sets its own TableName, the name a DataSet or serializer uses for the
            // table.
            datos.TableName = "infoBasica";
            return datos;
        }

        public DataTable f_dtt_datosComponentesEquipo(int p_int_idEquipo)
        {
            // Components are the active equipment whose id_equipo points to the given equipment.
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, equipo, equipo_codigo, equipo_serial, equ_estadoEquipo_estadoEquipo estado from view_equ_equipo "
                + "where id_equipo = @p0 and active = 1 order by equipo", p_int_idEquipo);
            datos.TableName = "componentes";
            return datos;
        }

        public DataTable f_dtt_planesMttoEquipo(int p_int_idEquipo)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, planMantenimiento, frecuenciaDias, ultimaEjecucion_fh from equ_planMantenimiento "
                + "where id_equipo = @p0 and active = 1 order by planMantenimiento", p_int_idEquipo);
            datos.TableName = "planesMtto";
            return datos;
        }

        public DataTable f_dtt_serviciosEquipo(int p_int_idEquipo)
        {
            // Returns all work orders of the equipment, without any active filter, newest first.
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, documento_codigo, fecha_fh, gen_tipoServicio_tipoServicio tipoServicio, "
                + "doc_estadoTipoDocumento_estadoTipoDocumento estado, motivoServicio from view_doc_documento_ot where id_equipo = @p0 order by fecha_fh desc", p_int_idEquipo);
            datos.TableName = "servicios";
            return datos;
        }

        /// <summary>Marks the equipment inactive and returns its row (id, active).</summary>
        public DataTable f_dtt_InactivarEquipo(int p_int_idEquipo)
        {
            // The update runs even when no row has that id, and the read after it then returns an
            // empty table.
            tablas.f_lng_ejecutarNoConsulta("update equ_equipo set active = 0 where id = @p0", p_int_idEquipo);
            // The row is read back after the update, so the caller sees the stored active value.
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, active from equ_equipo where id = @p0", p_int_idEquipo);
            datos.TableName = "equipo";
            return datos;
        }
    }
}
