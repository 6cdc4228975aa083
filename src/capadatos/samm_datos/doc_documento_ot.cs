using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento_ot : registro
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento_ot", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento_ot", id, idUsuario) { }

        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }

        public static DataTable f_dttdoc_documento_ots(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_ot", where, orden, columnas);
        }
    }
}
