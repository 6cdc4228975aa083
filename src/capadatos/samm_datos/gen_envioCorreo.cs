using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_envioCorreo : registro
    {
        public gen_envioCorreo(int idUsuario) : base("gen_envioCorreo", idUsuario) { }
        public gen_envioCorreo(int id, int idUsuario) : base("gen_envioCorreo", id, idUsuario) { }
        public string a_str_envioCorreo_codigo { get { return f_str_valor("envioCorreo_codigo"); } set { s_asignar("envioCorreo_codigo", value); } }
        public int a_int_id_reporte { get { return f_int_valor("id_reporte"); } set { s_asignar("id_reporte", value); } }

        public static DataTable f_dttgen_envioCorreos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_envioCorreo", where, orden, columnas);
        }
    }
}
