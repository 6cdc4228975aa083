using System.Data;

namespace capadatos.samm_datos
{
    public class seg_perfil : registro
    {
        public seg_perfil(int idUsuario) : base("seg_perfil", idUsuario) { }
        public seg_perfil(int id, int idUsuario) : base("seg_perfil", id, idUsuario) { }

        public string a_str_perfil { get { return f_str_valor("perfil"); } set { s_asignar("perfil", value); } }
        public string a_str_perfil_codigo { get { return f_str_valor("perfil_codigo"); } set { s_asignar("perfil_codigo", value); } }

        public static DataTable f_dttseg_perfiles(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("seg_perfil", where, orden, columnas);
        }
    }
}
