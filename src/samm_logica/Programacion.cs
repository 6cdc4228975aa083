using System;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>Scheduling (ort_programacion).</summary>
    public static class Programacion
    {
        /// <summary>Schedules the OT's next work for the user: a row without report from p_dat_inicio for p_dbl_horas hours. "" when it worked.</summary>
        public static string f_dtt_generarProgramacion(DateTime p_dat_inicio, double p_dbl_horas, int p_int_idOT, int p_int_idUsuario, int p_int_idTipoProgramacion, int p_int_idReporte, string p_str_uid)
        {
            if (p_dbl_horas <= 0)
                return "La duración debe ser mayor que cero";
            return new ort_programacion(p_int_idUsuario)
            {
                a_int_id_documento_ot = p_int_idOT,
                a_dat_desde_fh = p_dat_inicio,
                a_dbl_duracion = p_dbl_horas,
                a_str_hasta_h = p_dat_inicio.AddHours(p_dbl_horas).ToString("HH:mm"),
                a_int_id_tipoProgramacion = p_int_idTipoProgramacion,
                a_int_id_usuario = p_int_idUsuario,
                a_str_programacion = "reporte|" + p_int_idReporte,
            }.f_strInsertar(p_str_uid, "");
        }
    }
}
