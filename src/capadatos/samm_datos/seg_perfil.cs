/*
 * Binds registro to seg_perfil, a row that is new or loaded by id, with its perfil_codigo as text.
 */
namespace capadatos.samm_datos
{
    public class seg_perfil : registro
    {
        public seg_perfil(int idUsuario) : base("seg_perfil", idUsuario) { }
        public seg_perfil(int id, int idUsuario) : base("seg_perfil", id, idUsuario) { }

        public string a_str_perfil_codigo { get { return f_str_valor("perfil_codigo"); } set { s_asignar("perfil_codigo", value); } }
    }
}
