/*
 * Binds registro to the gen_tipoArchivo table: a new row or one loaded by id, plus a static query
 * of the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_tipoArchivo : registro
    {
        public gen_tipoArchivo(int idUsuario) : base("gen_tipoArchivo", idUsuario) { }
        public gen_tipoArchivo(int id, int idUsuario) : base("gen_tipoArchivo", id, idUsuario) { }

        public static DataTable f_dttgen_tipoArchivos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_tipoArchivo", where, orden, columnas);
        }
    }
}
