using System.Data;

namespace capadatos.samm_datos
{
    public class gen_archivo : registro
    {
        public gen_archivo(int idUsuario) : base("gen_archivo", idUsuario) { }
        public gen_archivo(int id, int idUsuario) : base("gen_archivo", id, idUsuario) { }

        public int a_int_idObjeto { get { return f_int_valor("idObjeto"); } set { s_asignar("idObjeto", value); } }
        public string a_str_tabla { get { return f_str_valor("tabla"); } set { s_asignar("tabla", value); } }
        public string a_str_archivo { get { return f_str_valor("archivo"); } set { s_asignar("archivo", value); } }
        public string a_str_descripcion { get { return f_str_valor("descripcion"); } set { s_asignar("descripcion", value); } }
        public bool a_bol_esPrincipal { get { return f_bol_valor("esPrincipal"); } set { s_asignar("esPrincipal", value); } }
        public long a_lng_tamano { get { return (long)f_dec_valor("tamano"); } set { s_asignar("tamano", value); } }

        public static DataTable f_dttgen_archivos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_archivo", where, orden, columnas);
        }

        public string a_str_archivo_codigo { get { return f_str_valor("archivo_codigo"); } set { s_asignar("archivo_codigo", value); } }
        public int a_int_id_tipoArchivo { get { return f_int_valor("id_tipoArchivo"); } set { s_asignar("id_tipoArchivo", value); } }
    }
}
