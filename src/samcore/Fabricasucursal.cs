/*
 * Adds and updates branches of third parties from JSON through GestionRegistro, finding the row to
 * update by its sucursal_codigo. Unlike the client methods, inserts pass an empty uid with the
 * user's eid.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>Branches (sucursales) of the third parties, known by their sucursal_codigo.</summary>
    public interface Isucursal
    {
        string f_str_agregarSucursal(JObject p_job_sucursal, ref ter_sucursal p_ter_sucursal);
        string f_str_actualizarSucursal(JObject p_job_sucursal, ref ter_sucursal p_ter_sucursal);
    }

    public static class Fabricasucursal
    {
        public static Isucursal obtenerSucursal(int p_int_idUsuario, string p_str_eid)
        {
            return new GestionSucursal(p_int_idUsuario, p_str_eid);
        }
    }

    public class GestionSucursal : Isucursal
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;

        public GestionSucursal(int p_int_idUsuario, string p_str_eid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
        }

        public string f_str_agregarSucursal(JObject p_job_sucursal, ref ter_sucursal p_ter_sucursal)
        {
            p_ter_sucursal = new ter_sucursal(m_int_idUsuario);
            return GestionRegistro.f_str_insertar(p_ter_sucursal, p_job_sucursal, "", m_str_eid);
        }

        public string f_str_actualizarSucursal(JObject p_job_sucursal, ref ter_sucursal p_ter_sucursal)
        {
            // f_int_buscarValor answering 0 means no branch has that code. The ref record is set
            // in both cases, and only a found id goes on to the update.
            int id = new ConsultaBD().f_int_buscarValor("sucursal_codigo", (string)p_job_sucursal["sucursal_codigo"], "ter_sucursal");
            p_ter_sucursal = id == 0 ? new ter_sucursal(m_int_idUsuario) : new ter_sucursal(id, m_int_idUsuario);
            if (id == 0)
                return "noexist|No existe la sucursal " + (string)p_job_sucursal["sucursal_codigo"];
            return GestionRegistro.f_str_actualizar(p_ter_sucursal, p_job_sucursal);
        }
    }
}
