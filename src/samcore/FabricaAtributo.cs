using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public interface IAtributo
    {
        JArray f_jar_listarAtributosEquipo(int p_int_idCatalogo);
    }

    public static class FabricaAtributo
    {
        public static IAtributo f_obj_obtenerAtributo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionAtributo(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class GestionAtributo : IAtributo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionAtributo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The attributes of an equipment catalogue (its technical sheet), in their order.</summary>
        public JArray f_jar_listarAtributosEquipo(int p_int_idCatalogo)
        {
            return JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id, a.atributo, a.atributo_codigo, a.id_tipoAtributo, a.esVariable, a.esObligatorio, a.valorMinimo, a.ValorMaximo, ca.orden "
                + "from cat_catalogo_atributo ca join cat_atributo a on a.id = ca.id_atributo "
                + "where ca.id_catalogo = @p0 and ca.active = 1 and a.active = 1 order by ca.orden, a.id", p_int_idCatalogo));
        }
    }
}
