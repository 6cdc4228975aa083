/*
 * Binds registro to gen_familia: rows are new or loaded by id, with a typed id_familia column that
 * reads 0 when absent or null, and a static query of the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_familia : registro
    {
        public gen_familia(int idUsuario) : base("gen_familia", idUsuario) { }
        public gen_familia(int id, int idUsuario) : base("gen_familia", id, idUsuario) { }

        public int a_int_id_familia { get { return f_int_valor("id_familia"); } set { s_asignar("id_familia", value); } }

        public static DataTable f_dttgen_familias(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_familia", where, orden, columnas);
        }
    }
}
