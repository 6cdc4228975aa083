/*
 * Binds registro to seg_usuario: usuario, clave, name, email, profile and tercero ids and the
 * esTecnico flag, for rows that are new or loaded by id, plus a static query of the table through
 * tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class seg_usuario : registro
    {
        public seg_usuario(int idUsuario) : base("seg_usuario", idUsuario) { }
        public seg_usuario(int id, int idUsuario) : base("seg_usuario", id, idUsuario) { }

        public string a_str_usuario { get { return f_str_valor("usuario"); } set { s_asignar("usuario", value); } }
        /// <summary>
        /// Read and written as the stored text; nothing in this class transforms it.
        /// </summary>
        public string a_str_clave { get { return f_str_valor("clave"); } set { s_asignar("clave", value); } }
        public string a_str_nombre { get { return f_str_valor("nombre"); } set { s_asignar("nombre", value); } }
        public string a_str_email { get { return f_str_valor("email"); } set { s_asignar("email", value); } }
        /// <summary>
        /// Reads 0 when the row has no profile.
        /// </summary>
        public int a_int_id_perfil { get { return f_int_valor("id_perfil"); } set { s_asignar("id_perfil", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public bool a_bol_esTecnico { get { return f_bol_valor("esTecnico"); } set { s_asignar("esTecnico", value); } }

        public static DataTable f_dttseg_usuarios(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("seg_usuario", where, orden, columnas);
        }
    }
}
