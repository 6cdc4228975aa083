/*
 * Maps a cat_listaPrecio row with its name and code, read and written by column name through the
 * registro base, and queries the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class cat_listaPrecio : registro
    {
        /// <summary>
        /// Unlike the other constructors, this one passes user id 0 to the base.
        /// </summary>
        public cat_listaPrecio() : base("cat_listaPrecio", 0) { }
        public cat_listaPrecio(int idUsuario) : base("cat_listaPrecio", idUsuario) { }
        public cat_listaPrecio(int id, int idUsuario) : base("cat_listaPrecio", id, idUsuario) { }

        public string a_str_listaPrecio { get { return f_str_valor("listaPrecio"); } set { s_asignar("listaPrecio", value); } }
        public string a_str_listaPrecio_codigo { get { return f_str_valor("listaPrecio_codigo"); } set { s_asignar("listaPrecio_codigo", value); } }

        public static DataTable f_dttcat_listaPrecios(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_listaPrecio", where, orden, columnas);
        }
    }
}
