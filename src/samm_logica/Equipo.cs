using System.Data;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>How an equipment's display name (CMM) is composed.</summary>
    public enum enu_cmm_procedimiento
    {
        cliente
    }

    /// <summary>Equipment helpers of the business rules.</summary>
    public static class Equipo
    {
        /// <summary>The id the next equipment will take.</summary>
        public static int f_int_siguienteID(string p_str_eid)
        {
            return System.Convert.ToInt32(tablas.f_dtt_ejecutarParametros("select coalesce(max(id), 0) + 1 from equ_equipo").Rows[0][0]);
        }

        /// <summary>The display name of an equipment from its model: for the client procedure "model - branch",
        /// otherwise "model - serial".</summary>
        public static string f_str_CMM(string p_str_idEquipo, string p_str_procedimiento)
        {
            DataTable equipo = tablas.f_dtt_ejecutarParametros("select c.catalogo, s.sucursal, e.equipo_serial from equ_equipo e "
                + "left join cat_catalogo c on c.id = e.id_catalogo_equipo left join ter_sucursal s on s.id = e.id_sucursal where e.id = @p0", p_str_idEquipo);
            if (equipo.Rows.Count == 0)
                return "";
            DataRow fila = equipo.Rows[0];
            return fila["catalogo"] + " - " + (p_str_procedimiento == enu_cmm_procedimiento.cliente.ToString() ? fila["sucursal"] : fila["equipo_serial"]);
        }
    }
}
