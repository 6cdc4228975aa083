/*
 * Creates and updates catalogue items of six kinds (repuesto, equipo, actividad, tempario,
 * producto, otro) from JSON, and lists catalogue rows by service type or as expenses. Each public
 * add or update builds its typed row, fills the out parameter and hands the row to one shared
 * f_str_agregar or f_str_actualizar. The item's codigoInventario is the key for both. Adding
 * rejects a code already used in cat_catalogo and fills in defaults. Updating finds the row
 * through the kind's view and fails with noexist| when the code is unknown. Column values are
 * copied from the JSON by GestionRegistro.s_asignarColumnas.
 */
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The catalogue items of each kind, created and updated from JSON keyed by codigoInventario. Each method
    /// answers "" when it worked, else the error with its prefix (schema|, exist|, noexist|, error|); the out row is
    /// never null.</summary>
    public interface ICatalogo
    {
        string f_str_agregarRepuesto(JObject p_job_item, out cat_catalogo_repuesto p_obj_catalogo);
        string f_str_actualizarRepuesto(JObject p_job_item, out cat_catalogo_repuesto p_obj_catalogo);
        string f_str_agregarEquipo(JObject p_job_item, out cat_catalogo_equipo p_obj_catalogo);
        string f_str_actualizarEquipo(JObject p_job_item, out cat_catalogo_equipo p_obj_catalogo);
        string f_str_agregarActividad(JObject p_job_item, out cat_catalogo_actividad p_obj_catalogo);
        string f_str_actualizarActividad(JObject p_job_item, out cat_catalogo_actividad p_obj_catalogo);
        string f_str_agregarTempario(JObject p_job_item, out cat_catalogo_tempario p_obj_catalogo);
        string f_str_actualizarTempario(JObject p_job_item, out cat_catalogo_tempario p_obj_catalogo);
        string f_str_agregarProducto(JObject p_job_item, out cat_catalogo_producto p_obj_catalogo);
        string f_str_actualizarProducto(JObject p_job_item, out cat_catalogo_producto p_obj_catalogo);
        string f_str_agregarOtro(JObject p_job_item, out cat_catalogo_otro p_obj_catalogo);
        string f_str_actualizarOtro(JObject p_job_item, out cat_catalogo_otro p_obj_catalogo);
        DataTable f_dtt_consultarCatalogoXTipoServicio(int p_int_idTipoServicio, int p_int_idTercero);
        DataTable f_dtt_obtenerCatalogosGasto();
    }

    public static class FabricaCatalogo
    {
        /// <summary>
        /// The two overloads differ only in uid; the shorter one passes "" as uid, which later
        /// reaches f_strInsertar.
        /// </summary>
        public static ICatalogo f_obj_crearcata(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionCatalogo(p_int_idUsuario, p_str_eid, p_str_uid);
        }

        public static ICatalogo f_obj_crearcata(int p_int_idUsuario, string p_str_eid)
        {
            return new GestionCatalogo(p_int_idUsuario, p_str_eid, "");
        }
    }

    public class GestionCatalogo : ICatalogo
    {
        // the default subtype of each kind (cat_subtipoCatalogo rows of db/seed.sql)
        private const int c_int_repuesto = 1, c_int_equipo = 2, c_int_tempario = 3, c_int_producto = 4, c_int_actividad = 5, c_int_otro = 6;
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionCatalogo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Each update looks up the id first, in the view of its own kind. An id of 0 from the
        /// lookup reaches f_str_actualizar, which then answers noexist|.
        /// </summary>
        public string f_str_agregarRepuesto(JObject p_job_item, out cat_catalogo_repuesto p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_repuesto(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_repuesto); }
        public string f_str_actualizarRepuesto(JObject p_job_item, out cat_catalogo_repuesto p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_repuesto(f_int_buscar(p_job_item, "cat_catalogo_repuesto"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }
        public string f_str_agregarEquipo(JObject p_job_item, out cat_catalogo_equipo p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_equipo(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_equipo); }
        public string f_str_actualizarEquipo(JObject p_job_item, out cat_catalogo_equipo p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_equipo(f_int_buscar(p_job_item, "cat_catalogo_equipo"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }
        public string f_str_agregarActividad(JObject p_job_item, out cat_catalogo_actividad p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_actividad(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_actividad); }
        public string f_str_actualizarActividad(JObject p_job_item, out cat_catalogo_actividad p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_actividad(f_int_buscar(p_job_item, "cat_catalogo_actividad"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }
        public string f_str_agregarTempario(JObject p_job_item, out cat_catalogo_tempario p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_tempario(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_tempario); }
        public string f_str_actualizarTempario(JObject p_job_item, out cat_catalogo_tempario p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_tempario(f_int_buscar(p_job_item, "cat_catalogo_tempario"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }
        public string f_str_agregarProducto(JObject p_job_item, out cat_catalogo_producto p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_producto(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_producto); }
        public string f_str_actualizarProducto(JObject p_job_item, out cat_catalogo_producto p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_producto(f_int_buscar(p_job_item, "cat_catalogo_producto"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }
        public string f_str_agregarOtro(JObject p_job_item, out cat_catalogo_otro p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_otro(m_int_idUsuario); return f_str_agregar(p_job_item, p_obj_catalogo, c_int_otro); }
        public string f_str_actualizarOtro(JObject p_job_item, out cat_catalogo_otro p_obj_catalogo) { p_obj_catalogo = new cat_catalogo_otro(f_int_buscar(p_job_item, "cat_catalogo_otro"), m_int_idUsuario); return f_str_actualizar(p_job_item, p_obj_catalogo); }

        private static string f_str_codigo(JObject p_job_item)
        {
            // Reads codigoInventario at the top level; a missing field gives "", which both paths
            // reject as a schema| error.
            return p_job_item.SelectToken("codigoInventario")?.ToString() ?? "";
        }

        /// <summary>The id of the item of that kind with the item's codigoInventario (0 when there is none).</summary>
        private static int f_int_buscar(JObject p_job_item, string p_str_tipo)
        {
            // Searching view_cat_catalogo_equipo, for example, means a code that belongs to
            // another kind is not found and gives 0.
            return new ConsultaBD().f_int_buscarValor("codigoInventario", f_str_codigo(p_job_item), "view_" + p_str_tipo);
        }

        /// <summary>A new item of a kind: the JSON fields that name columns of cat_catalogo; catalogo_codigo and
        /// catalogo default to codigoInventario, the subtype to the kind's default one.</summary>
        private string f_str_agregar(JObject p_job_item, cat_catalogo p_obj_catalogo, int p_int_subtipo)
        {
            string codigo = f_str_codigo(p_job_item);
            if (codigo == "")
                return "schema|Es requerido el campo codigoInventario";
            // The duplicate check covers cat_catalogo as a whole, so a code already used by an
            // item of any kind is refused, not only one of the same kind.
            if (tablas.f_dtt_ejecutarParametros("select id from cat_catalogo where codigoInventario = @p0", codigo).Rows.Count > 0)
                return "exist|Ya existe el catálogo con codigoInventario " + codigo;
            // Defaults are applied after the JSON columns, so values sent in the JSON win.
            // Example: {"codigoInventario":"R-10"} as a repuesto gets catalogo_codigo "R-10",
            // catalogo "R-10" and subtype 1.
            GestionRegistro.s_asignarColumnas(p_obj_catalogo, p_job_item, "cat_catalogo");
            if (string.IsNullOrEmpty(p_obj_catalogo.a_str_catalogo_codigo))
                p_obj_catalogo.a_str_catalogo_codigo = codigo;
            if (string.IsNullOrEmpty(p_obj_catalogo.a_str_catalogo))
                p_obj_catalogo.a_str_catalogo = codigo;
            if (p_obj_catalogo.a_int_id_subTipoCatalogo == 0)
                p_obj_catalogo.a_int_id_subTipoCatalogo = p_int_subtipo;
            string error = p_obj_catalogo.f_strInsertar(m_str_uid, m_str_eid);
            // Insert failures are prefixed error| so callers can tell them from the schema|,
            // exist| and noexist| cases.
            return error == "" ? "" : "error|" + error;
        }

        /// <summary>Writes the JSON fields that name columns into the item of that kind found by codigoInventario.</summary>
        private string f_str_actualizar(JObject p_job_item, cat_catalogo p_obj_catalogo)
        {
            string codigo = f_str_codigo(p_job_item);
            if (codigo == "")
                return "schema|Es requerido el campo codigoInventario";
            // Checked after the code, so a missing codigoInventario reports schema| rather than
            // noexist|. On update no defaults are filled in.
            if (p_obj_catalogo.a_int_id == 0)
                return "noexist|No existe el catálogo con codigoInventario " + codigo;
            GestionRegistro.s_asignarColumnas(p_obj_catalogo, p_job_item, "cat_catalogo");
            string error = p_obj_catalogo.f_strActualizar();
            return error == "" ? "" : "error|" + error;
        }

        /// <summary>The active catalogue items set for a service type (cat_catalogo_tipoServicio), for that client or for all (id_tercero 0).</summary>
        public DataTable f_dtt_consultarCatalogoXTipoServicio(int p_int_idTipoServicio, int p_int_idTercero)
        {
            // id_tercero 0 marks an entry that applies to every client. Example: for client 12,
            // entries with id_tercero 0 or 12 are returned, and each item appears once because of
            // the in subquery.
            DataTable datos = tablas.f_dtt_ejecutarParametros("select c.id, c.catalogo, c.catalogo_codigo from cat_catalogo c "
                + "where c.active = 1 and c.id in (select ct.id_catalogo from cat_catalogo_tipoServicio ct where ct.active = 1 and ct.id_tipoServicio = @p0 "
                + "and ct.id_tercero in (0, @p1)) order by c.catalogo", p_int_idTipoServicio, p_int_idTercero);
            // The name travels with the DataTable, for example when it is serialised as XML or
            // added to a DataSet.
            datos.TableName = "catalogosOT";
            return datos;
        }

        /// <summary>The expense items: the active catalogue rows of kind otro, as catalogo.otro, cat_catalogo_otro_codigoInventario and id.</summary>
        public DataTable f_dtt_obtenerCatalogosGasto()
        {
            // The column catalogo.otro is quoted with backticks because its name contains a dot.
            return tablas.f_dtt_ejecutarParametros("select `catalogo.otro`, codigoInventario cat_catalogo_otro_codigoInventario, id from view_cat_catalogo_otro where active = 1 order by catalogo, id");
        }
    }
}
