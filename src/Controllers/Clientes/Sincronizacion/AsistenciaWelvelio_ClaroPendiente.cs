// TEMPORARY (issue 11): the two members of AsistenciaWelvelio_Claro that Click/Reporte.cs calls, until issue 10 brings
// AsistenciaWelvelio_Claro.cs (SharePoint) into the build. Delete this file then. Until then sending to SharePoint is
// not available: the call only reports it in the request log.
namespace Controllers.Clientes.Sincronizacion
{
    public class AsistenciaWelvelio_Claro
    {
        private readonly int m_int_idUsuario;

        public AsistenciaWelvelio_Claro(int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_usuario, string p_str_clave, string p_str_urlConsumir, int p_int_idObjetoSAMM)
        {
            m_int_idUsuario = p_int_idUsuario;
        }

        public void s_enviarArchivos(string p_str_idClaro, string p_str_listaSharePoint, int p_id_OT)
        {
            samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios().f_int_registrarPeticion(m_int_idUsuario, "[SharePoint] [" + p_str_listaSharePoint + "]",
                "syn", "s_enviarArchivos", "SharePoint no disponible: ticket " + p_str_idClaro + ", OT " + p_id_OT);
        }
    }
}
