using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>An activity of the catalogue (table cat_catalogo.actividad, here cat_catalogo_actividad): its
    /// own column [catalogo.actividad] and the catalogue columns of its parent.</summary>
    public class cat_catalogo_actividad : registro
    {
        public cat_catalogo_actividad(int idUsuario) : base("cat_catalogo_actividad", idUsuario) { }
        public cat_catalogo_actividad(int id, int idUsuario) : base("cat_catalogo_actividad", id, idUsuario) { }

        public string a_str_catalogo_actividad { get { return f_str_valor("catalogo.actividad"); } set { s_asignar("catalogo.actividad", value); } }
        public string a_str_catalogo { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }
        public string a_str_catalogo_codigo { get { return f_str_valor("catalogo_codigo"); } set { s_asignar("catalogo_codigo", value); } }
        public int a_int_id_subTipoCatalogo { get { return f_int_valor("id_subTipoCatalogo"); } set { s_asignar("id_subTipoCatalogo", value); } }

        public static DataTable f_dttcat_catalogo_actividades(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_actividad", where, orden, columnas);
        }
    }
}
