/*
 * Stores a catalogue item's stock in a warehouse from a JSON item. The factory binds a
 * GestionBodega to the caller's user id, company code and uid, and f_str_agregarInventario uses
 * them for every row it writes. It validates the two ids, looks for the cat_catalogo_bodega row of
 * that item and warehouse, copies the matching JSON columns onto it through
 * GestionRegistro.s_asignarColumnas, then updates or inserts. Failures come back as "kind|message"
 * strings.
 */
using System;
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>Warehouse stock of catalogue items.</summary>
    public interface IBodega
    {
        string f_str_agregarInventario(JObject p_job_item, out cat_catalogo_bodega p_obj_catalogoBodega);
    }

    public static class FabricaBodega
    {
        public static IBodega f_obj_obtenerBodega(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionBodega(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class GestionBodega : IBodega
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionBodega(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>Puts an item's stock in a warehouse (id_catalogo, id_bodega and the JSON fields that name columns
        /// of cat_catalogo_bodega: catalogo_bodega, existencia, disponible, reservado...): the row of that item and
        /// warehouse is updated, or added when there is none. "" when it worked, else the error.</summary>
        public string f_str_agregarInventario(JObject p_job_item, out cat_catalogo_bodega p_obj_catalogoBodega)
        {
            // The out row is assigned before any check, so callers get an unsaved object even on
            // the schema or noexist returns.
            p_obj_catalogoBodega = new cat_catalogo_bodega(m_int_idUsuario);
            int idCatalogo, idBodega;
            // A missing token gives null and fails TryParse, as does "12.5"; "12" passes.
            if (!int.TryParse(p_job_item.SelectToken("id_catalogo")?.ToString(), out idCatalogo) || !int.TryParse(p_job_item.SelectToken("id_bodega")?.ToString(), out idBodega))
                return "schema|Son requeridos los campos id_catalogo e id_bodega como enteros";
            // Only the catalogue item is checked to exist; the warehouse id is not.
            if (tablas.f_dtt_ejecutarParametros("select id from cat_catalogo where id = @p0", idCatalogo).Rows.Count == 0)
                return "noexist|No existe el catálogo con id " + idCatalogo;
            DataTable existente = tablas.f_dtt_ejecutarParametros("select id from cat_catalogo_bodega where id_catalogo = @p0 and id_bodega = @p1", idCatalogo, idBodega);
            // An existing row is reloaded by its id, so the write below becomes an update of it.
            if (existente.Rows.Count > 0)
                p_obj_catalogoBodega = new cat_catalogo_bodega(Convert.ToInt32(existente.Rows[0]["id"]), m_int_idUsuario);
            GestionRegistro.s_asignarColumnas(p_obj_catalogoBodega, p_job_item, "cat_catalogo_bodega");
            // Only the insert takes uid and eid.
            string error = existente.Rows.Count > 0 ? p_obj_catalogoBodega.f_strActualizar() : p_obj_catalogoBodega.f_strInsertar(m_str_uid, m_str_eid);
            return error == "" ? "" : "error|" + error;
        }
    }
}
