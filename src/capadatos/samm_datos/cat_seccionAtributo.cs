/*
 * Maps a cat_seccionAtributo row with its name, code and family id, each read and written by
 * column name through the registro base.
 */
namespace capadatos.samm_datos
{
    public class cat_seccionAtributo : registro
    {
        public cat_seccionAtributo(int idUsuario) : base("cat_seccionAtributo", idUsuario) { }
        public cat_seccionAtributo(int id, int idUsuario) : base("cat_seccionAtributo", id, idUsuario) { }

        public string a_str_seccionAtributo { get { return f_str_valor("seccionAtributo"); } set { s_asignar("seccionAtributo", value); } }
        public string a_str_seccionAtributo_codigo { get { return f_str_valor("seccionAtributo_codigo"); } set { s_asignar("seccionAtributo_codigo", value); } }
        public int a_int_id_familia { get { return f_int_valor("id_familia"); } set { s_asignar("id_familia", value); } }
    }
}
