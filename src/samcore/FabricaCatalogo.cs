using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    public interface ICatalogo
    {
        DataTable f_dtt_consultarCatalogoXTipoServicio(int p_int_idTipoServicio, int p_int_idTercero);
    }

    public static partial class FabricaCatalogo
    {
        public static ICatalogo f_obj_crearcata(int p_int_idUsuario, string p_str_eid)
        {
            return new Catalogo(p_int_idUsuario, p_str_eid);
        }
    }

    public partial class Catalogo : ICatalogo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;

        public Catalogo(int p_int_idUsuario, string p_str_eid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
        }

        /// <summary>The active catalogue items set for a service type (cat_catalogo_tipoServicio), for that client or for all (id_tercero 0).</summary>
        public DataTable f_dtt_consultarCatalogoXTipoServicio(int p_int_idTipoServicio, int p_int_idTercero)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select c.id, c.catalogo, c.catalogo_codigo from cat_catalogo c "
                + "where c.active = 1 and c.id in (select ct.id_catalogo from cat_catalogo_tipoServicio ct where ct.active = 1 and ct.id_tipoServicio = @p0 "
                + "and ct.id_tercero in (0, @p1)) order by c.catalogo", p_int_idTipoServicio, p_int_idTercero);
            datos.TableName = "catalogosOT";
            return datos;
        }
    }
}
