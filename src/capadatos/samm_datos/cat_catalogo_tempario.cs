using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind tempario (a row of cat_catalogo; view view_cat_catalogo_tempario).</summary>
    public class cat_catalogo_tempario : cat_catalogo
    {
        public cat_catalogo_tempario(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_tempario(int id, int idUsuario) : base(id, idUsuario) { }

        public string a_str_catalogo_tempario { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }

        public static DataTable f_dttcat_catalogo_temparios(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_tempario", where, orden, columnas);
        }
    }
}
