using System.Data;
using capadatos.samm_datos;

namespace samcore.Mantenimiento
{
    public interface ISistema
    {
        DataTable f_obj_obtenerSistemasXEquipo(int p_int_idEquipo);
    }

    public static partial class FabricaSistema
    {
        public static ISistema f_obtenerSistema(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Sistema(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public partial class Sistema : ISistema
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid, m_str_uid;

        public Sistema(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The systems (gen_sistema) of the equipment and of its components.</summary>
        public DataTable f_obj_obtenerSistemasXEquipo(int p_int_idEquipo)
        {
            return tablas.f_dtt_ejecutarParametros("select s.id, s.sistema, s.sistema_codigo from gen_sistema s where s.active = 1 and s.id in "
                + "(select e.id_sistema from equ_equipo e where e.id = @p0 or e.id_equipo = @p0) order by s.sistema", p_int_idEquipo);
        }
    }
}
