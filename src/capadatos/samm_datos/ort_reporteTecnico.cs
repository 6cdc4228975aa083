/*
 * Binds registro to ort_reporteTecnico: a report tied to an OT and a gasto document, with its
 * texts, number, idmob, position, start and hours. Rows are new or loaded by id; there is no
 * static query of the table.
 */
using System;

namespace capadatos.samm_datos
{
    public class ort_reporteTecnico : registro
    {
        public ort_reporteTecnico(int idUsuario) : base("ort_reporteTecnico", idUsuario) { }
        public ort_reporteTecnico(int id, int idUsuario) : base("ort_reporteTecnico", id, idUsuario) { }

        public string a_str_reporteTecnico_codigo { get { return f_str_valor("reporteTecnico_codigo"); } set { s_asignar("reporteTecnico_codigo", value); } }
        /// <summary>
        /// The column name holds a dot, and it is written bracketed as [id_documento.ot].
        /// </summary>
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }
        public int a_int_id_documento_gasto { get { return f_int_valor("id_documento_gasto"); } set { s_asignar("id_documento_gasto", value); } }
        public string a_str_trabajos { get { return f_str_valor("trabajos"); } set { s_asignar("trabajos", value); } }
        public string a_str_recomendaciones { get { return f_str_valor("recomendaciones"); } set { s_asignar("recomendaciones", value); } }
        public string a_str_compromisos { get { return f_str_valor("compromisos"); } set { s_asignar("compromisos", value); } }
        public string a_str_comentario { get { return f_str_valor("comentario"); } set { s_asignar("comentario", value); } }
        public string a_str_numero { get { return f_str_valor("numero"); } set { s_asignar("numero", value); } }
        public string a_str_idmob { get { return f_str_valor("idmob"); } set { s_asignar("idmob", value); } }
        /// <summary>
        /// Latitude and longitude are kept as text and are never parsed here.
        /// </summary>
        public string a_str_latitud { get { return f_str_valor("latitud"); } set { s_asignar("latitud", value); } }
        public string a_str_longitud { get { return f_str_valor("longitud"); } set { s_asignar("longitud", value); } }
        /// <summary>
        /// Text given for desde_fh through s_asignarCampo in dd/MM/yyyy form becomes a DateTime;
        /// absent reads DateTime.MinValue.
        /// </summary>
        public DateTime a_dat_desde_fh { get { return f_dat_valor("desde_fh"); } set { s_asignar("desde_fh", value); } }
        /// <summary>
        /// Reads 0 when unset or null.
        /// </summary>
        public double a_dbl_horas { get { return f_dbl_valor("horas"); } set { s_asignar("horas", value); } }
    }
}
