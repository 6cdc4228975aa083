/*
 * Binds registro to ort_programacion, one schedule row of an OT with its report links, activity,
 * start, duration, end hour, type and user; rows are new or loaded by id, and the static method
 * queries the table through tablas.f_dtt_consultar.
 */
using System;
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>The time scheduled (or worked, with a technical report) on an OT.</summary>
    public class ort_programacion : registro
    {
        /// <summary>The kinds of schedule, by the ids of ort_tipoProgramacion.</summary>
        public enum e_int_tipoProgramacion { Trabajo = 1 }

        public ort_programacion(int idUsuario) : base("ort_programacion", idUsuario) { }
        public ort_programacion(int id, int idUsuario) : base("ort_programacion", id, idUsuario) { }

        public int a_int_id_reporteTecnico { get { return f_int_valor("id_reporteTecnico"); } set { s_asignar("id_reporteTecnico", value); } }
        public int a_int_id_reporteTecnico_origen { get { return f_int_valor("id_reporteTecnico_origen"); } set { s_asignar("id_reporteTecnico_origen", value); } }
        /// <summary>
        /// The column name holds a dot, and registro writes it bracketed as [id_documento.ot] on
        /// insert and update.
        /// </summary>
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }
        public int a_int_id_catalogo_actividad { get { return f_int_valor("id_catalogo_actividad"); } set { s_asignar("id_catalogo_actividad", value); } }
        /// <summary>
        /// desde_fh ends in _fh, so text given through s_asignarCampo in dd/MM/yyyy form is parsed
        /// to a DateTime; this setter already passes a DateTime.
        /// </summary>
        public DateTime a_dat_desde_fh { get { return f_dat_valor("desde_fh"); } set { s_asignar("desde_fh", value); } }
        public double a_dbl_duracion { get { return f_dbl_valor("duracion"); } set { s_asignar("duracion", value); } }
        public string a_str_programacion { get { return f_str_valor("programacion"); } set { s_asignar("programacion", value); } }
        public int a_int_id_tipoProgramacion { get { return f_int_valor("id_tipoProgramacion"); } set { s_asignar("id_tipoProgramacion", value); } }
        /// <summary>
        /// hasta_h does not end in _fh or _ff, so its text is stored exactly as given.
        /// </summary>
        public string a_str_hasta_h { get { return f_str_valor("hasta_h"); } set { s_asignar("hasta_h", value); } }
        public int a_int_id_usuario { get { return f_int_valor("id_usuario"); } set { s_asignar("id_usuario", value); } }

        public static DataTable f_dttort_programaciones(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("ort_programacion", where, orden, columnas);
        }
    }
}
