/*
 * Lists the active systems of one equipment. The factory keeps user id, eid and uid in
 * GestionSistema, but the single query uses only the equipment id.
 */
using System.Data;
using capadatos.samm_datos;

namespace samcore.Mantenimiento
{
    public interface ISistema
    {
        DataTable f_obj_obtenerSistemasXEquipo(int p_int_idEquipo);
    }

    public static class FabricaSistema
    {
        public static ISistema f_obtenerSistema(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionSistema(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class GestionSistema : ISistema
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionSistema(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The active systems (parts grouped by function) of an equipment.</summary>
        public DataTable f_obj_obtenerSistemasXEquipo(int p_int_idEquipo)
        {
            // Only rows with active = 1 are selected, sorted by system name, with id, sistema and
            // sistema_codigo. No rows match an equipment id that has no systems.
            return tablas.f_dtt_ejecutarParametros("select id, sistema, sistema_codigo from equ_sistema where id_equipo = @p0 and active = 1 order by sistema", p_int_idEquipo);
        }
    }
}
