/*
 * Binds registro to seg_registroPeticion: one logged request with its user id, application, code,
 * text, esExitosa flag and response message. A new row is filled through the setters and written
 * with f_strInsertar; the static method queries the table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class seg_registroPeticion : registro
    {
        public seg_registroPeticion(int idUsuario) : base("seg_registroPeticion", idUsuario) { }
        public seg_registroPeticion(int id, int idUsuario) : base("seg_registroPeticion", id, idUsuario) { }

        public int a_int_id_usuario { get { return f_int_valor("id_usuario"); } set { s_asignar("id_usuario", value); } }
        /// <summary>
        /// Reads false when unset or null, so a row whose flag was never set reads as unsuccessful.
        /// </summary>
        public bool a_bol_esExitosa { get { return f_bol_valor("esExitosa"); } set { s_asignar("esExitosa", value); } }
        public string a_str_aplicacion { get { return f_str_valor("aplicacion"); } set { s_asignar("aplicacion", value); } }
        public string a_str_registroPeticion_codigo { get { return f_str_valor("registroPeticion_codigo"); } set { s_asignar("registroPeticion_codigo", value); } }
        public string a_str_registroPeticion { get { return f_str_valor("registroPeticion"); } set { s_asignar("registroPeticion", value); } }
        public string a_str_mensajeRespuesta { get { return f_str_valor("mensajeRespuesta"); } set { s_asignar("mensajeRespuesta", value); } }

        public static DataTable f_dttseg_registroPeticiones(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("seg_registroPeticion", where, orden, columnas);
        }
    }
}
