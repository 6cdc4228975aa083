using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class cat_catalogo : registro
    {
        public cat_catalogo(int idUsuario) : base("cat_catalogo", idUsuario) { }
        public cat_catalogo(int id, int idUsuario) : base("cat_catalogo", id, idUsuario) { }
        public string a_str_catalogo { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }
        public string a_str_codigoInventario { get { return f_str_valor("codigoInventario"); } set { s_asignar("codigoInventario", value); } }

        public static DataTable f_dttcat_catalogos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo", where, orden, columnas);
        }
    }
}
