using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind otro (a row of cat_catalogo; view view_cat_catalogo_otro).</summary>
    public class cat_catalogo_otro : cat_catalogo
    {
        public cat_catalogo_otro(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_otro(int id, int idUsuario) : base(id, idUsuario) { }

        public string a_str_catalogo_otro { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }

        public static DataTable f_dttcat_catalogo_otros(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_otro", where, orden, columnas);
        }
    }
}
