using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>Stock of the catalogue items in the warehouses (cat_catalogo_bodega).</summary>
    public partial interface IBodega
    {
        string f_str_agregarInventario(JObject p_job_inventario, ref cat_catalogo_bodega p_obj_catalogoBodega);
    }

    public static partial class FabricaBodega
    {
        public static IBodega f_obj_obtenerBodega(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionBodega(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public partial class GestionBodega : IBodega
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

        /// <summary>Adds the stock row of an item in a warehouse, or updates it when the pair already has one.</summary>
        public string f_str_agregarInventario(JObject p_job_inventario, ref cat_catalogo_bodega p_obj_catalogoBodega)
        {
            var l_dtt = tablas.f_dtt_ejecutarParametros("select id from cat_catalogo_bodega where id_catalogo = @p0 and id_bodega = @p1",
                (string)p_job_inventario["id_catalogo"], (string)p_job_inventario["id_bodega"]);
            if (l_dtt.Rows.Count == 0)
            {
                p_obj_catalogoBodega = new cat_catalogo_bodega(m_int_idUsuario);
                return GestionRegistro.f_str_insertar(p_obj_catalogoBodega, p_job_inventario, m_str_uid, m_str_eid);
            }
            p_obj_catalogoBodega = new cat_catalogo_bodega(System.Convert.ToInt32(l_dtt.Rows[0]["id"]), m_int_idUsuario);
            return GestionRegistro.f_str_actualizar(p_obj_catalogoBodega, p_job_inventario);
        }
    }
}
