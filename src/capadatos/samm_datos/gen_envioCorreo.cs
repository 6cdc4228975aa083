/*
 * Binds registro to the gen_envioCorreo table: a new row or one loaded by id, plus a static query
 * of the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_envioCorreo : registro
    {
        public gen_envioCorreo(int idUsuario) : base("gen_envioCorreo", idUsuario) { }
        public gen_envioCorreo(int id, int idUsuario) : base("gen_envioCorreo", id, idUsuario) { }

        public static DataTable f_dttgen_envioCorreos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_envioCorreo", where, orden, columnas);
        }
    }
}
