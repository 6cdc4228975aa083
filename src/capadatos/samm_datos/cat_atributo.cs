using System.Data;

namespace capadatos.samm_datos
{
    public class cat_atributo : registro
    {
        public cat_atributo(int idUsuario) : base("cat_atributo", idUsuario) { }
        public cat_atributo(int id, int idUsuario) : base("cat_atributo", id, idUsuario) { }

        public string a_str_atributo { get { return f_str_valor("atributo"); } set { s_asignar("atributo", value); } }
        public string a_str_atributo_codigo { get { return f_str_valor("atributo_codigo"); } set { s_asignar("atributo_codigo", value); } }

        public static DataTable f_dttcat_atributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_atributo", where, orden, columnas);
        }
    }
}
