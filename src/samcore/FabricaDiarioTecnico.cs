namespace samcore
{
    /// <summary>The technician's daily report.</summary>
    public interface IDiarioTecnico
    {
        string f_str_seccionesReporte();
    }

    public static class FabricaDiarioTecnico
    {
        public static IDiarioTecnico f_obj_obtenerDiario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new DiarioTecnico(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class DiarioTecnico : IDiarioTecnico
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public DiarioTecnico(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The sections the mobile technical report shows: the general parameter seccionesReporte of module mobile.</summary>
        public string f_str_seccionesReporte()
        {
            return Aplicacion.f_str_parametroGeneral("seccionesReporte", "mobile", m_str_eid);
        }
    }
}
