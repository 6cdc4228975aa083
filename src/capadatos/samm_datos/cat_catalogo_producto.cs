using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind producto (a row of cat_catalogo; view view_cat_catalogo_producto).</summary>
    public class cat_catalogo_producto : cat_catalogo
    {
        public cat_catalogo_producto(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_producto(int id, int idUsuario) : base(id, idUsuario) { }

        public string a_str_catalogo_producto { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }

        public static DataTable f_dttcat_catalogo_productos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_producto", where, orden, columnas);
        }
    }
}
