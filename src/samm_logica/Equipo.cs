using System;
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

        /// <summary>The trace kinds, by their id in equ_tipoTrazabilidad.</summary>
        public enum e_int_tiposTrazabilidad { ReporteSinInicio = 1 }

        /// <summary>Whether equipment of that catalogue item keeps an hour meter (cat_catalogo.manejaHorometro).</summary>
        public static bool f_bol_manejaHorometro(int p_int_idCatalogoEquipo)
        {
            DataTable catalogo = tablas.f_dtt_ejecutarParametros("select manejaHorometro from cat_catalogo where id = @p0", p_int_idCatalogoEquipo);
            return catalogo.Rows.Count > 0 && catalogo.Rows[0][0] != DBNull.Value && Convert.ToBoolean(catalogo.Rows[0][0]);
        }

        /// <summary>"" when the reading is valid: not negative and not below a reading taken at or before that date.</summary>
        public static string f_str_horometroValido(double p_dbl_horometro, int p_int_idEquipo, DateTime p_dat_fecha)
        {
            if (p_dbl_horometro < 0)
                return "El horómetro no puede ser negativo";
            object anterior = tablas.f_dtt_ejecutarParametros("select max(horometro) from equ_trazabilidad where id_equipo = @p0 and fecha_ff <= @p1", p_int_idEquipo, p_dat_fecha).Rows[0][0];
            if (anterior != DBNull.Value && p_dbl_horometro < Convert.ToDouble(anterior))
                return "El horómetro es menor que la lectura anterior (" + anterior + ")";
            return "";
        }

        /// <summary>Whether the reading is the equipment's latest (not below its current value).</summary>
        public static bool f_bln_esUltimoHorometro(equ_equipo p_obj_equipo, double p_dbl_horometro)
        {
            return p_dbl_horometro >= p_obj_equipo.a_dbl_horometroActual;
        }

        /// <summary>Records the movement and saves the equipment. "" when it worked, else the error text.</summary>
        public static string f_str_regMovimiento(equ_trazabilidad p_obj_trazabilidad, equ_equipo p_obj_equipo, string p_str_uid, string p_str_eid)
        {
            string error = p_obj_trazabilidad.f_strInsertar(p_str_uid, p_str_eid);
            return error != "" ? error : p_obj_equipo.f_strActualizar();
        }
    }
}
