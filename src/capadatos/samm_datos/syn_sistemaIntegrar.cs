/*
 * Binds registro to syn_sistemaIntegrar, always loaded by id (with user 0 when none is given),
 * exposing code, usuario, clave, token, urlAutenticacion and id_tipoAutenticacion as stored.
 * Setting only token and calling f_strActualizar writes just that column, plus id_usuario_modifico
 * where the table has it.
 */
namespace capadatos.samm_datos
{
    public class syn_sistemaIntegrar : registro
    {
        public syn_sistemaIntegrar(int id, int idUsuario) : base("syn_sistemaIntegrar", id, idUsuario) { }
        public syn_sistemaIntegrar(int id) : base("syn_sistemaIntegrar", id, 0) { }

        public string a_str_sistemaIntegrar_codigo { get { return f_str_valor("sistemaIntegrar_codigo"); } set { s_asignar("sistemaIntegrar_codigo", value); } }
        public string a_str_usuario { get { return f_str_valor("usuario"); } set { s_asignar("usuario", value); } }
        public string a_str_clave { get { return f_str_valor("clave"); } set { s_asignar("clave", value); } }
        public string a_str_token { get { return f_str_valor("token"); } set { s_asignar("token", value); } }
        public string a_str_urlAutenticacion { get { return f_str_valor("urlAutenticacion"); } set { s_asignar("urlAutenticacion", value); } }
        public int a_int_id_tipoAutenticacion { get { return f_int_valor("id_tipoAutenticacion"); } set { s_asignar("id_tipoAutenticacion", value); } }
    }
}
