/*
 * Binds registro to ter_tercero: a third party with its name, nit, code, short name, contact data,
 * client and supplier flags, and state, nature and zone ids, for rows that are new or loaded by
 * id, plus a static query of the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class ter_tercero : registro
    {
        /// <summary>
        /// Uses user 0, so an insert stamps id_usuario_creo 0 where the table has that column.
        /// </summary>
        public ter_tercero() : base("ter_tercero", 0) { }
        public ter_tercero(int idUsuario) : base("ter_tercero", idUsuario) { }
        public ter_tercero(int id, int idUsuario) : base("ter_tercero", id, idUsuario) { }

        public string a_str_tercero { get { return f_str_valor("tercero"); } set { s_asignar("tercero", value); } }
        public string a_str_tercero_nit { get { return f_str_valor("tercero_nit"); } set { s_asignar("tercero_nit", value); } }
        public string a_str_tercero_codigo { get { return f_str_valor("tercero_codigo"); } set { s_asignar("tercero_codigo", value); } }
        public string a_str_tercero_nombreCorto { get { return f_str_valor("tercero_nombreCorto"); } set { s_asignar("tercero_nombreCorto", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }
        public string a_str_fax { get { return f_str_valor("fax"); } set { s_asignar("fax", value); } }
        public string a_str_contacto { get { return f_str_valor("contacto"); } set { s_asignar("contacto", value); } }
        /// <summary>
        /// The client and supplier flags read false when unset or null.
        /// </summary>
        public bool a_bol_escliente { get { return f_bol_valor("escliente"); } set { s_asignar("escliente", value); } }
        public bool a_bol_esProveedor { get { return f_bol_valor("esProveedor"); } set { s_asignar("esProveedor", value); } }
        /// <summary>
        /// The state, nature and zone ids read 0 when unset.
        /// </summary>
        public int a_int_id_estadoTercero { get { return f_int_valor("id_estadoTercero"); } set { s_asignar("id_estadoTercero", value); } }
        public int a_int_id_naturalezaTercero { get { return f_int_valor("id_naturalezaTercero"); } set { s_asignar("id_naturalezaTercero", value); } }
        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }

        public static DataTable f_dttter_terceros(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("ter_tercero", where, orden, columnas);
        }
    }
}
