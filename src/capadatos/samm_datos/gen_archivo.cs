using System.Data;

namespace capadatos.samm_datos
{
    public class gen_archivo : registro
    {
        public gen_archivo(int idUsuario) : base("gen_archivo", idUsuario) { }
        public gen_archivo(int id, int idUsuario) : base("gen_archivo", id, idUsuario) { }

        public static DataTable f_dttgen_archivos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_archivo", where, orden, columnas);
        }
    }
}
