using System.Data;
using capadatos.samm_datos;

namespace samcore.Actualizacion
{
    public interface IActualizacion
    {
        string f_str_utlimaVersionLiberada();
        DataTable f_dtt_obtenerDetalleVersionCliente(string p_str_llave);
        DataTable f_dtt_obtenerSolicitudesAcerca(string p_str_versionCliente, string p_str_versionLiberada);
    }

    public static class FabricaActualizacion
    {
        public static IActualizacion f_obtenerActualizacion(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Actualizacion();
        }
    }

    /// <summary>
    /// Versions and their change requests (act_version, act_solicitudAcerca) and the licence detail of a key
    /// (lic_licencia). A version is known to the clients by its versionCliente form.
    /// </summary>
    public class Actualizacion : IActualizacion
    {
        public string f_str_utlimaVersionLiberada()
        {
            DataTable version = tablas.f_dtt_ejecutarParametros("select versionCliente from act_version where liberada = 1 order by fechaLiberacion desc, id desc limit 1");
            return version.Rows.Count == 0 ? "" : version.Rows[0][0].ToString();
        }

        public DataTable f_dtt_obtenerDetalleVersionCliente(string p_str_llave)
        {
            return tablas.f_dtt_ejecutarParametros("select horas, fechaVencimiento, soporteActivo from lic_licencia where llave = @p0 and active = 1", p_str_llave);
        }

        /// <summary>The changes of every version from the client's one up to the released one, both included.</summary>
        public DataTable f_dtt_obtenerSolicitudesAcerca(string p_str_versionCliente, string p_str_versionLiberada)
        {
            return tablas.f_dtt_ejecutarParametros(
                "select v.version, s.cambio from act_solicitudAcerca s join act_version v on v.id = s.id_version " +
                "where v.fechaLiberacion >= (select fechaLiberacion from act_version where versionCliente = @p0) " +
                "and v.fechaLiberacion <= (select fechaLiberacion from act_version where versionCliente = @p1) order by v.fechaLiberacion, s.id",
                p_str_versionCliente, p_str_versionLiberada);
        }
    }
}
