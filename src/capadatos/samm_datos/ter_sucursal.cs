/*
 * Binds registro to ter_sucursal: a branch of a tercero with its name, code, address, phone,
 * contact, zone, fax and email, for rows that are new or loaded by id, plus a static query of the
 * table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class ter_sucursal : registro
    {
        public ter_sucursal(int idUsuario) : base("ter_sucursal", idUsuario) { }
        public ter_sucursal(int id, int idUsuario) : base("ter_sucursal", id, idUsuario) { }

        public string a_str_sucursal { get { return f_str_valor("sucursal"); } set { s_asignar("sucursal", value); } }
        public string a_str_sucursal_codigo { get { return f_str_valor("sucursal_codigo"); } set { s_asignar("sucursal_codigo", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public string a_str_direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_contacto { get { return f_str_valor("contacto"); } set { s_asignar("contacto", value); } }
        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }
        /// <summary>
        /// Since column names ignore case, a_str_Direccion shares the direccion column with
        /// a_str_direccion, and setting either changes both.
        /// </summary>
        public string a_str_Direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }
        public string a_str_Fax { get { return f_str_valor("fax"); } set { s_asignar("fax", value); } }
        public string a_str_Email { get { return f_str_valor("email"); } set { s_asignar("email", value); } }

        public static DataTable f_dttter_sucursales(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("ter_sucursal", where, orden, columnas);
        }
    }
}
