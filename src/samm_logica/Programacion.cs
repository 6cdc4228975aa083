using System;
using capadatos.samm_datos;

namespace samm_logica
{
    public static class Programacion
    {
        /// <summary>Schedules on the OT the hours given from the start given (the rest of the work a report left unfinished). "" when done, else the error.</summary>
        public static string f_dtt_generarProgramacion(DateTime p_dat_inicio, double p_dbl_horas, int p_int_idOT, int p_int_idUsuario, int p_int_idTipoProgramacion, int p_int_idReporte, string p_str_uid)
        {
            if (p_dbl_horas <= 0)
                return "schema|La duracion de la programacion debe ser mayor que cero";
            if (new doc_documento_ot(p_int_idOT, p_int_idUsuario).a_int_id == 0)
                return "noexist|No existe la OT " + p_int_idOT;
            return new ort_programacion(p_int_idUsuario)
            {
                a_int_id_documento_ot = p_int_idOT,
                a_dat_desde_fh = p_dat_inicio,
                a_dbl_duracion = p_dbl_horas,
                a_int_id_tipoProgramacion = p_int_idTipoProgramacion,
                a_int_id_reporteTecnico_origen = p_int_idReporte,
                a_int_id_usuario = p_int_idUsuario
            }.f_strInsertar(p_str_uid, "");
        }
    }
}
