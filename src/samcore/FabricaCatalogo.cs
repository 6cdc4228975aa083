using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The catalogue (cat_catalogo).</summary>
    public interface ICatalogo
    {
        DataTable f_dtt_obtenerCatalogosGasto();
    }

    public static partial class FabricaCatalogo
    {
        public static ICatalogo f_obj_crearcata(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Catalogo(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public partial class Catalogo : ICatalogo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid, m_str_uid;

        public Catalogo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The expense items: the active catalogue rows marked esGasto, as catalogo.otro, cat_catalogo_otro_codigoInventario and id.</summary>
        public DataTable f_dtt_obtenerCatalogosGasto()
        {
            return tablas.f_dtt_ejecutarParametros("select catalogo [catalogo.otro], codigoInventario cat_catalogo_otro_codigoInventario, id from cat_catalogo where esGasto = 1 and active = 1 order by catalogo, id");
        }
    }
}
